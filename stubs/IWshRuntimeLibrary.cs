// 替身（stub）：IWshRuntimeLibrary 是 Windows Script Host 的 COM 类型库，.NET SDK 无法解析它的 COM 引用。
// 这里只有安装程序调用的成员，在 Windows 上通过后期绑定 WScript.Shell COM 对象创建快捷方式；
// 其他系统上创建会抛出异常，调用方（CommonUtil.CreateStartMenuShortcut、FinishPage.CreateDesktopShortcut）已捕获。
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
            return new WshShortcut(WshShortcut.Invoke(shell, "CreateShortcut", BindingFlags.InvokeMethod, pathLink));
        }
    }

    public class WshShellClass : WshShell
    {
    }

    public interface IWshShortcut
    {
        /// <summary>
        /// These properties are set-only here, while the interop IWshShortcut also lets them be
        /// read.
        /// </summary>
        string TargetPath { set; }
        string WorkingDirectory { set; }
        string IconLocation { set; }
        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly object shortcut;

        internal WshShortcut(object shortcut)
        {
            this.shortcut = shortcut;
        }

        internal static object Invoke(object target, string name, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(name, flags, null, target, args);
        }

        public string TargetPath
        {
            set { Invoke(shortcut, "TargetPath", BindingFlags.SetProperty, value); }
        }

        public string WorkingDirectory
        {
            set { Invoke(shortcut, "WorkingDirectory", BindingFlags.SetProperty, value); }
        }

        public string IconLocation
        {
            set { Invoke(shortcut, "IconLocation", BindingFlags.SetProperty, value); }
        }

        public void Save()
        {
            Invoke(shortcut, "Save", BindingFlags.InvokeMethod);
        }
    }
}
