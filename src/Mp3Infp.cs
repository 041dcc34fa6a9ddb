using System;
using System.Runtime.InteropServices;

namespace AlvoTec
{
    /// <summary>
    /// Calls into mp3infp.dll, which the user installs or puts beside the exe. When it is absent,
    /// each call throws DllNotFoundException.
    /// </summary>
    public static class Mp3Infp
    {
        public enum MediaFileType
        {
            AVI = 3
        }

        [DllImport("mp3infp.dll", EntryPoint = "mp3infp_Load", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint Load(IntPtr hWnd, string szFileName);

        [DllImport("mp3infp.dll", EntryPoint = "mp3infp_GetType", CallingConvention = CallingConvention.StdCall)]
        public static extern MediaFileType GetFileType();

        [DllImport("mp3infp.dll", EntryPoint = "mp3infp_SetValue", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint SetValue(string szValueName, string buf);

        [DllImport("mp3infp.dll", EntryPoint = "mp3infp_Save", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint Save(string szFileName);
    }
}
