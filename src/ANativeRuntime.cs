using System.Runtime.InteropServices;
using System.Text;
using AOT;
using UnityEngine;
using UnityLua;
using Debug=UnityEngine.Debug;

using System;

/// <summary>
/// Wrapper for the native AFile package functionality.
/// </summary>
public static class AFileWrapper
{
#if UNITY_ANDROID && !UNITY_EDITOR   // 如果调试安卓样本，修改成相应的宏
    private const string DLL_NAME = "AngelicaMobile";
#else
    private const string DLL_NAME = "AngelicaMobile";
#endif

    [DllImport(DLL_NAME, EntryPoint = "exp_af_Initialize")]
    public static extern bool exp_af_Initialize();

    [DllImport(DLL_NAME, EntryPoint = "exp_af_Finalize")]
    public static extern bool exp_af_Finalize();

    [DllImport(DLL_NAME, EntryPoint = "exp_af_SetBaseDir")]
    public static extern bool exp_af_SetBaseDir([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] str);

    [DllImport(DLL_NAME, EntryPoint = "gifConvertPng")]
    public static extern int gifConvertPng([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] str);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_SetBackupBaseDir")]
    public static extern bool exp_af_SetBackupBaseDir([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] str);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_ReadFileAllBytes")]
    private static extern bool exp_af_ReadFileAllBytes([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] szPath, int nPathLen, out IntPtr pData, out int nLength);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_ReadSepFileAllBytes")]
    private static extern bool exp_af_ReadSepFileAllBytes([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] szPath, int nPathLen, out IntPtr pData, out int nLength);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_ReleaseFileBuffer")]
    public static extern void exp_af_ReleaseFileBuffer(IntPtr pBuffer);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_SetReadOnly")]
    public static extern void exp_af_SetReadOnly(bool b);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_SetKeepFullPath")]
    public static extern void exp_af_SetKeepFullPath(bool b);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_SetAlgorithmID")]
    public static extern void exp_af_SetAlgorithmID(int id);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_OpenFilePackage")]
    private static extern bool exp_af_OpenFilePackage([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] szPckFile, int nPckFileLen, [MarshalAsAttribute(UnmanagedType.LPArray)] byte[] szFolder, int nFolderLen);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_OpenBackupFilePackage")]
    public static extern bool exp_af_OpenBackupFilePackage([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] szPckFile, int nPckFileLen, [MarshalAsAttribute(UnmanagedType.LPArray)] byte[] szFolder, int nFolderLen);

    [DllImport(DLL_NAME, EntryPoint = "exp_af_CloseAllFilePackages")]
    public static extern void exp_af_CloseAllFilePackages();

    [DllImport(DLL_NAME, EntryPoint = "exp_af_IsFileExist")]
    public static extern bool exp_af_IsFileExist([MarshalAsAttribute(UnmanagedType.LPArray)] byte[] szPath);


    public static byte[] StringToAnsiUtf8(string str)
    {
        Encoding utf8 = Encoding.UTF8;
        int length = utf8.GetByteCount(str);
        byte[] utf8Bytes = new byte[length + 1];
        utf8.GetBytes(str, 0, str.Length, utf8Bytes, 0);
        return utf8Bytes;
    }

    public static byte[] StringToAnsi(string str)
    {
        return StringToAnsiUtf8(str);
    }

    public static string PckDebugDir
    {
        get { return m_pckDebugDir; }
    }

    private static string m_pckDebugDir;

    public static bool af_SetBaseDir(string str)
    {
        m_pckDebugDir = System.IO.Path.Combine(str, "pck");
        byte[] ansi = StringToAnsi(str);
        return exp_af_SetBaseDir(ansi);
    }

    public static bool exp_af_SetBackupBaseDir(string str)
    {
        byte[] ansi = StringToAnsi(str);
        return exp_af_SetBackupBaseDir(ansi);
    }

    public static int gifConvertPng(string str)
    {
        byte[] ansi = StringToAnsi(str);
        return gifConvertPng(ansi);
    }

    public static bool af_ReadFileAllBytes(string path, out IntPtr pData, out int nLength)
    {
        string debugPath = m_pckDebugDir == null ? null : System.IO.Path.Combine(m_pckDebugDir, path);
        if (debugPath != null && System.IO.File.Exists(debugPath))
        {
            byte[] ansiDebugPath = StringToAnsi(debugPath);
            return exp_af_ReadSepFileAllBytes(ansiDebugPath, ansiDebugPath.Length, out pData, out nLength);
        }
        else
        {
            byte[] ansi = StringToAnsi(path);
            return exp_af_ReadFileAllBytes(ansi, ansi.Length, out pData, out nLength);
        }
    }

    public static byte[] af_ReadFileAllBytes(string path)
    {
        IntPtr ptr = IntPtr.Zero;
        byte[] data = null;
        try
        {
            int nLength;
            if (!af_ReadFileAllBytes(path, out ptr, out nLength))
            {
                return null;
            }
            data = new byte[nLength];
            Marshal.Copy(ptr, data, 0, nLength);
        }
        finally
        {
            exp_af_ReleaseFileBuffer(ptr);
        }
        return data;
    }

    public static bool af_ReadSepFileAllBytes(string path, out IntPtr pData, out int nLength)
    {
        byte[] ansi = StringToAnsi(path);
        return exp_af_ReadSepFileAllBytes(ansi, ansi.Length, out pData, out nLength);
    }

    public static bool af_OpenFilePackage(string pckFile, string folder)
    {
        byte[] ansiFile = StringToAnsi(pckFile);
        byte[] ansiFolder = StringToAnsi(folder);
        return exp_af_OpenFilePackage(ansiFile, ansiFile.Length, ansiFolder, ansiFolder.Length);
    }

    public static bool af_OpenBackupFilePackage(string pckFile, string folder)
    {
        byte[] ansiFile = StringToAnsi(pckFile);
        byte[] ansiFolder = StringToAnsi(folder);
        return exp_af_OpenBackupFilePackage(ansiFile, ansiFile.Length, ansiFolder, ansiFolder.Length);
    }

    public static bool exp_af_IsFileExist(string strFilePath)
    {
        byte[] ansi = StringToAnsi(strFilePath);
        return exp_af_IsFileExist(ansi);
    }

    public static System.IO.UnmanagedMemoryStream af_OpenRead(string path)
    {
        IntPtr pData;
        int nLength;
        if (!af_ReadFileAllBytes(path, out pData, out nLength))
        {
            throw new System.IO.IOException("failed to read file: " + path);
        }
        return new AFileMemoryStream(pData, nLength);
    }

    private class AFileMemoryStream : System.IO.UnmanagedMemoryStream
    {
        private bool disposed;
        private IntPtr m_pBuffer;

        public unsafe AFileMemoryStream(IntPtr pBuffer, long bufferLength)
            : base((byte*)pBuffer, bufferLength)
        {
            m_pBuffer = pBuffer;
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                AFileWrapper.exp_af_ReleaseFileBuffer(m_pBuffer);
                m_pBuffer = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }

        ~AFileMemoryStream()
        {
            Dispose(false);
        }
    }

    public static byte[] af_ReadAllBytes(string path)
    {
        IntPtr pData = IntPtr.Zero;
        try
        {
            int nLength;
            if (!af_ReadFileAllBytes(path, out pData, out nLength))
            {
                throw new System.IO.IOException("failed to read file: " + path);
            }
            byte[] bytes = new byte[nLength];
            Marshal.Copy(pData, bytes, 0, nLength);
            return bytes;
        }
        finally
        {
            exp_af_ReleaseFileBuffer(pData);
        }
    }

    public static string af_ReadAllText(string path, Encoding encoding)
    {
        return encoding.GetString(af_ReadAllBytes(path));
    }

    public static string af_ReadAllText(string path)
    {
        return Encoding.UTF8.GetString(af_ReadAllBytes(path));
    }

}

/// <summary>
/// Static class for native runtime support.
/// </summary>
public static class ANativeRuntime
{
    private const string IMPORT_NAME = "AngelicaMobile";

    [DllImport(IMPORT_NAME, EntryPoint = "setupAssetFILEWrapper")]
    private static extern void setupAssetFILEWrapper();

    [DllImport(IMPORT_NAME, EntryPoint = "exp_init_UnityLog")]
    public static extern void exp_init_UnityLog(Delegate_UnityLog func);
    
    [DllImport(IMPORT_NAME, EntryPoint = "exp_init_UnityException")]
    public static extern void exp_init_UnityException(Delegate_UnityException func);

    [DllImport(IMPORT_NAME, EntryPoint = "exp_setup_luastate")]
    public static extern void exp_setup_luastate(IntPtr L);

    [DllImport(IMPORT_NAME, EntryPoint = "exp_clear_luastate")]
    public static extern void exp_clear_luastate();

    /// <summary>
    /// Sets up the native asset file wrapper and registers the native log callbacks.
    /// </summary>
    public static void Init()
    {
        setupAssetFILEWrapper();
        InitEncodingConvertor();
    }

    // The native side keeps these pointers, so the delegates are held here for the program's life.
    private static Delegate_UnityLog s_UnityLog = UnityLog;
    private static Delegate_UnityException s_UnityException = UnityException;

    private static void InitEncodingConvertor()
    {
        exp_init_UnityLog(s_UnityLog);
        exp_init_UnityException(s_UnityException);
    }


    [MonoPInvokeCallback(typeof(Delegate_wcstombs_converter))]
    private static int WcsToMbsConverter(int codePage, IntPtr inStr, int inLen, IntPtr outBuffer, int outSize)
    {
        char[] charBuffer = new char[inLen];
        Marshal.Copy(inStr, charBuffer, 0, charBuffer.Length);
        Encoding enc;
        if (codePage == 936)
        {
            enc = Encoding.UTF8;
        }
        else
        {
            enc = Encoding.GetEncoding(codePage);
        }
        
        if (outBuffer == IntPtr.Zero)
        {
            return enc.GetByteCount(charBuffer);
        }
        else
        {
            byte[] buffer = enc.GetBytes(charBuffer);
            if (buffer.Length > outSize)
            {
                return -1;
            }
            Marshal.Copy(buffer, 0, outBuffer, buffer.Length);
            return buffer.Length;
        }
    }

    [MonoPInvokeCallback(typeof(Delegate_mbstowcs_converter))]
    private static int MbsToWcsConverter(int codePage, IntPtr inStr, int inLen, IntPtr outBuffer, int outSize)
    {
        byte[] byteBuffer = new byte[inLen];
        Marshal.Copy(inStr, byteBuffer, 0, byteBuffer.Length);
        Encoding enc;
        if (codePage == 936)
        {
            enc = Encoding.UTF8;
        }
        else
        {
            enc = Encoding.GetEncoding(codePage);
        }

        if (outBuffer == IntPtr.Zero)
        {
            return enc.GetCharCount(byteBuffer);
        }
        else
        {
            char[] buffer = enc.GetChars(byteBuffer);
            if (buffer.Length > outSize)
            {
                return -1;
            }
            Marshal.Copy(buffer, 0, outBuffer, buffer.Length);
            return buffer.Length;
        }
    }


    [MonoPInvokeCallback(typeof(Delegate_UnityLog))]
    private static void UnityLog(LogType logType, string log)
    {
        switch (logType)
        {
            case LogType.Assert:
                {
                    Debug.LogError(log);
                    break;
                }
            case LogType.Error:
                {
                    Debug.LogError(log);
                    break;
                }
            case LogType.Warning:
                {
                    Debug.LogWarning(log);
                    break;
                }
            case LogType.Exception:
                {
                    Debug.LogError(log);
                    break;
                }
            case LogType.Log:
                {
                    Debug.Log(log);
                    break;
                }
        }
    }

    [MonoPInvokeCallback(typeof(Delegate_UnityException))]
    private static void UnityException(string log)
    {
        Debug.LogError(log);
    }


    public delegate int Delegate_mbstowcs_converter(int codePage, IntPtr inStr, int inLen, IntPtr outBuffer, int outSize);
    public delegate int Delegate_wcstombs_converter(int codePage, IntPtr inStr, int inLen, IntPtr outBuffer, int outSize);
    public delegate void Delegate_UnityLog(LogType logType, string log);
    public delegate void Delegate_UnityException(string log);
}
