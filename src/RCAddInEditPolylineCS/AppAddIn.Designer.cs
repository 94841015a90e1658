using System;
using System.ComponentModel;
using System.Diagnostics;
using RootPro.RootProCAD;

namespace RCAddInEditPolylineCS
{
    public sealed partial class AppAddIn
    {
        // アドイン開始時のイベント
        public event EventHandler Startup;

        // アドイン終了時のイベント
        public event EventHandler Shutdown;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void OnStartup()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override void FinishInitialization()
        {
            base.FinishInitialization();
            this.OnStartup();
            this.InternalStartup();
            if (this.Startup != null)
            {
                this.Startup(this, EventArgs.Empty);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override void OnShutdown()
        {
            if (this.Shutdown != null)
            {
                this.Shutdown(this, EventArgs.Empty);
            }
            base.OnShutdown();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override string PrimaryCookie
        {
            get
            {
                return "AppAddIn";
            }
        }
    }
}
