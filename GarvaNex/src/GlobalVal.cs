/*
 * Holds process-wide static state: flags for exiting the app and stopping a task, and an
 * error-message callback that ShowErrMsg forwards to. Other code reads and writes these through
 * static properties, so every part of the program sees the same values.
 */
using System;

namespace GarvaNex
{
    class GlobalVal
    {
        public delegate void ShowErrMsgCB(string msg);

        private static Boolean s_bExitApp;
        private static Boolean s_bStopTask;
        private static Boolean s_bStopTaskClicked;
        private static ShowErrMsgCB s_fnShowErrMsg;


        public static Boolean IsExitApp
        {
            get { return s_bExitApp; }
            set { s_bExitApp = value; }
        }

        public static Boolean StopTask
        {
            get { return s_bStopTask; }
            set { s_bStopTask = value; }
        }

        public static Boolean StopTaskClicked
        {
            get { return s_bStopTaskClicked; }
            set { s_bStopTaskClicked = value; }
        }

        /// <summary>
        /// Write-only, so a registered callback can be replaced but not read back.
        /// </summary>
        public static ShowErrMsgCB ShowErrMsgCallBack
        {
            set { s_fnShowErrMsg = value; }
        }

        /// <summary>
        /// Binds the memcpy export of ntdll.dll with the Cdecl calling convention; being protected,
        /// only derived classes can call it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ntdll.dll", EntryPoint = "memcpy",
                          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        /// <summary>
        /// The size argument is a byte count, as in the C memset.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ntdll.dll", EntryPoint = "memset",
                          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern IntPtr memset(IntPtr dest, int val, uint _Size);
    
        public static void ShowErrMsg(string msg)
        {
            // Until a callback is registered, messages are silently dropped rather than raising an
            // error.
            if (s_fnShowErrMsg != null)
                s_fnShowErrMsg(msg);
        }
    }
}
