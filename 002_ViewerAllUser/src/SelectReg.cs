/*
 * Reads product settings and two Windows policy values from HKEY_LOCAL_MACHINE, always opening
 * keys read-only. Each public getter gets its key from a private opener, casts one value, and
 * disposes the key through using. Each opener throws NullReferenceException with NOT_REGISTRY_MSG
 * when its key is absent. Values are cast, not converted: a missing value comes back as null from
 * the byte[] getters, while the int getters and getRegWork throw. A value stored as a different
 * registry type fails the cast.
 */
using System;
using Microsoft.Win32;

/// <summary>
/// レジストリ格納クラス
/// </summary>
public static class SelectReg
{
    /// <summary>
    /// レジストリパスの定義
    /// </summary>
    private const string SELECT_REG_PATH = @"SOFTWARE\ZenveTo\発見伝";
    /// <summary>
    /// Value names are used as they stand; these four are all read from SELECT_REG_PATH.
    /// </summary>
    private const string SELECT_PORK = "Pork";
    private const string SELECT_USB_PERMISSION_KEY = "USBPermission";
    private const string SELECT_FORMOPEN_KEY = "FormOpen";
    private const string SELECT_WORK_KEY = "Work";

    /// <summary>
    /// This is the Windows Explorer policy key, and NoDriveTypeAutoRun in it is a DWORD, which is
    /// read below as an int.
    /// </summary>
    private const string AUTO_RUN_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer";
    private const string AUTO_RUN_REG_NO_DRIVE_TYPE_KEY = "NoDriveTypeAutoRun";

    /// <summary>
    /// This is also opened under HKEY_LOCAL_MACHINE, because every opener here uses
    /// Registry.LocalMachine.
    /// </summary>
    private const string USB_NOT_WRITE_PATH = @"System\CurrentControlSet\Control\StorageDevicePolicies";
    /// <summary>
    /// USBの書き込みを禁止するレジストリ(なしが初期値だがインストール後、有りになっているはず)
    /// </summary>
    private const string USB_NOT_WRITE_KEY = "WriteProtect";

    /// <summary>
    /// 操作ログを出力するかどうか
    /// </summary>
    private const string LOG_FLG_PATH = @"SOFTWARE\ZenveTo\発見伝";
    /// <summary>
    /// LOG_FLG_PATH is the same path as SELECT_REG_PATH; this flag is one more binary value in that
    /// key.
    /// </summary>
    private const string LOG_FLG_KEY = "Water";

    /// <summary>
    /// Every opener puts this message in the NullReferenceException it throws.
    /// </summary>
    private const string NOT_REGISTRY_MSG = "レジストリが用意されていません。";

    /// <summary>
    /// レジストリに格納されているポーク値を返します。
    /// </summary>
    /// <returns>pork value</returns>
    public static byte[] getPork()
    {
        using (RegistryKey regSelectTarget = getRegSelectTarget())
        {
            // The result is null when the value is absent, because casting null to byte[]
            // succeeds.
            return (byte[])regSelectTarget.GetValue(SELECT_PORK);
        }
    }

    public static byte[] getRegSecureList()
    {
        using (RegistryKey regSelectTarget = getRegSelectTarget())
        {
            return (byte[])regSelectTarget.GetValue(SELECT_USB_PERMISSION_KEY);
        }
    }

    public static byte[] getRegFormOpen()
    {
        using (RegistryKey regSelectTarget = getRegSelectTarget())
        {
            return (byte[])regSelectTarget.GetValue(SELECT_FORMOPEN_KEY);
        }
    }

    public static string getRegWork()
    {
        using (RegistryKey regSelectTarget = getRegSelectTarget())
        {
            // ToString turns any stored kind into text, but a missing value makes this line throw
            // NullReferenceException.
            return regSelectTarget.GetValue(SELECT_WORK_KEY).ToString();
        }
    }

    /// <summary>
    /// 自動実行の無効可否を返します
    /// </summary>
    /// <returns></returns>
    public static int getRegNoDriveTypeAutoRun()
    {
        using (RegistryKey regAutoRunTarget = getRegAutoRunTarget())
        {
            // This unboxes the value: a REG_DWORD arrives as an int, a missing value throws, and a
            // value of any other kind throws InvalidCastException.
            return (int)regAutoRunTarget.GetValue(AUTO_RUN_REG_NO_DRIVE_TYPE_KEY);
        }
    }

    /// <summary>
    /// USB経由の書込みの制限可否を返します
    /// </summary>
    /// <returns></returns>
    public static int getRegUSBNotWrite()
    {
        using (RegistryKey regUSBNotWriteTarget = getRegUSBNotWriteTarget())
        {
            return (int)regUSBNotWriteTarget.GetValue(USB_NOT_WRITE_KEY);
        }
    }

    /// <summary>
    /// 操作ログを出力するかどうか
    /// </summary>
    /// <returns></returns>
    public static byte[] getRegLogFlg()
    {
        using (RegistryKey regLogFlgTarget = getRegLogFlgTarget())
        {
            return (byte[])regLogFlgTarget.GetValue(LOG_FLG_KEY);
        }
    }

    /// <summary>
    /// レジストリをオープンします。
    /// </summary>
    /// <returns></returns>
    private static RegistryKey getRegSelectTarget()
    {
        // Passing false opens the key read-only, so none of these getters can change the registry.
        RegistryKey regSelectTarget = Registry.LocalMachine.OpenSubKey(SELECT_REG_PATH, false);

        if (regSelectTarget == null)
        {
            // Callers see a missing key as an exception, never as a null return.
            throw new NullReferenceException(NOT_REGISTRY_MSG);
        }

        return regSelectTarget;
    }

    private static RegistryKey getRegAutoRunTarget()
    {
        RegistryKey regAutoRun = Registry.LocalMachine.OpenSubKey(AUTO_RUN_PATH, false);

        if (regAutoRun == null)
        {
            throw new NullReferenceException(NOT_REGISTRY_MSG);
        }

        return regAutoRun;
    }

    private static RegistryKey getRegUSBNotWriteTarget()
    {
        RegistryKey regUSBNotWrite = Registry.LocalMachine.OpenSubKey(USB_NOT_WRITE_PATH, false);

        if (regUSBNotWrite == null)
        {
            throw new NullReferenceException(NOT_REGISTRY_MSG);
        }

        return regUSBNotWrite;
    }

    private static RegistryKey getRegLogFlgTarget()
    {
        RegistryKey regLogFlg = Registry.LocalMachine.OpenSubKey(LOG_FLG_PATH, false);

        if (regLogFlg == null)
        {
            throw new NullReferenceException(NOT_REGISTRY_MSG);
        }

        return regLogFlg;
    }
}
