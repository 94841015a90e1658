/*
 * Saves, overrides and restores the application's shape-snap settings for delete mode.
 * userSnapSave copies the current values into the two fields, pointingSnapStart turns snapping on
 * with point snap added, and pointingSnapEnd writes the saved values back.
 */
using System;
using RootPro.RootProCAD;


namespace RCAddInEditPolylineCS
{
    public sealed partial class AppAddIn
    {
        /// <summary>
        /// 指示図形スナップを一時的に設定する
        /// </summary>
        /// 
        private Boolean UserEnableShapeSnap = false;
        private ShapeSnapTypes UserShapeSnapType = 0;


        private void pointingSnapStart()
        {
            // 指示図形スナップを設定する

            Settings.EnableShapeSnap = true;
            // The OR adds point snap while keeping the user's other snap types.
            Settings.ShapeSnapTypes |= ShapeSnapTypes.Point;
        }


        private void pointingSnapEnd()
        {
            // 指示図形スナップをもとに戻す

            Settings.EnableShapeSnap = UserEnableShapeSnap;
            Settings.ShapeSnapTypes = UserShapeSnapType;
        }

        private void userSnapSave()
        {
            // 指示図形スナップを保持する

            UserEnableShapeSnap = Settings.EnableShapeSnap;
            UserShapeSnapType = Settings.ShapeSnapTypes;
        }

    }

}
