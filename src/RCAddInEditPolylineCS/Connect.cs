using System;
using RootPro.RootProCAD;
using System.AddIn;

namespace RCAddInEditPolylineCS
{
    /// <summary>
    /// アドインクラス
    /// </summary>
    /// <remarks>
    /// クラス名は任意のものに変更してください
    /// フレンドリー名は任意のものに変更してください
    /// </remarks>
    [AddIn("AppAddIn", Version = "1.0" , Publisher = "" , Description = "")]
    public sealed partial class AppAddIn : ApplicationEntryPoint
    {

    }
}
