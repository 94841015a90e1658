// RootPro CAD の代わり（スタンドイン）: アドインの基底クラス、設定、ホスト側の読み込み
using System;
using RootPro.RootProCAD.Command;

namespace RootPro.RootProCAD
{
    // 指示図形スナップの種類
    [Flags]
    public enum ShapeSnapTypes
    {
        None = 0,
        Point = 1
    }

    // アプリケーションの設定
    public class ApplicationSettings
    {
        public bool EnableShapeSnap { get; set; }
        public ShapeSnapTypes ShapeSnapTypes { get; set; }
    }

    // アドインの基底クラス
    public abstract class ApplicationEntryPoint
    {
        internal CadApplication application;

        public CommandManager CommandManager
        {
            get { return application.CommandManager; }
        }

        public ApplicationSettings Settings
        {
            get { return application.Settings; }
        }

        public Document ActiveDocument
        {
            get { return application.ActiveDocument; }
        }

        protected internal virtual void FinishInitialization()
        {
        }

        protected internal virtual void OnShutdown()
        {
        }

        protected internal virtual string PrimaryCookie
        {
            get { return null; }
        }
    }

    // ホスト側: アドインを読み込み、コマンド、設定、図面を持つ
    public class CadApplication
    {
        public CommandManager CommandManager { get; } = new CommandManager();
        public ApplicationSettings Settings { get; } = new ApplicationSettings();
        public Document ActiveDocument { get; } = new Document();

        public void LoadAddIn(ApplicationEntryPoint addIn)
        {
            addIn.application = this;
            addIn.FinishInitialization();
        }

        public void UnloadAddIn(ApplicationEntryPoint addIn)
        {
            addIn.OnShutdown();
        }
    }
}
