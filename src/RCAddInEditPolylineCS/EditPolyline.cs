/*
 * Registers the polyline-editing command and a macro that runs it when the add-in starts, and
 * builds the command's parameter groups. AddParameters creates the edit-type list (ID 0), then
 * AddParametersSub lays out either the add groups or the delete groups. The add groups are shape
 * ID 1 and position list ID 2, plus, through AddParametersAddSub, vertex-number group ID 3 for the
 * middle position and point group ID 4. The delete groups are polyline ID 5 and point group ID 6,
 * which holds vertex-number item ID 7. The parameter-change handler looks up these IDs and removes
 * groups by index when the user switches modes.
 */
using System;
using System.Windows.Forms;

using RootPro.RootProCAD.Command;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Geometry;

namespace RCAddInEditPolylineCS
{
    public sealed partial class AppAddIn
    {
        // 連続線の編集
        private string PolylineCommandName = "RootPro.AddIn.EditPolyline";

        /// <summary>
        /// Values follow the order of the position list items, so a SelectedIndex is cast to and
        /// compared with this enum directly; EditType does the same for the edit-type list.
        /// </summary>
        private enum AddType
        {
            AddTypeStart,
            AddTypeMiddle,
            AddTypeEnd
        }

        private enum EditType
        {
            EditTypeAdd,
            EditTypeDelete
        }

        private void AppAddIn_Startup(object sender, System.EventArgs e)
        {
            // マクロコマンドを登録する
            CommandManager.AddMacroCommand("連続線編集", new MacroCommandCallback(MacroCommand));

            // 「連続線編集」コマンドを登録する
            Command command = CommandManager.AddCommand(PolylineCommandName);
            command.Name = "連続線編集";
            // パラメータ作成
            AddParameters(command,EditType.EditTypeAdd);

            // イベントを登録する
            command.Begin += new CommandBeginEventHandler(command_Begin);
            command.End += new EventHandler(command_End);
        }

        /// <summary>
        /// Removal passes a new delegate, which matches the one registered at startup because
        /// delegates compare equal by target and method.
        /// </summary>
        private void AppAddIn_Shutdown(System.Object sender, System.EventArgs e)
        {
            // マクロコマンドを削除する
            CommandManager.RemoveMacroCommand(new MacroCommandCallback(MacroCommand));
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void InternalStartup()
        {
            // FinishInitialization calls InternalStartup before it raises Startup, so these
            // handlers are attached in time to receive that first event.
            this.Startup += new System.EventHandler(AppAddIn_Startup);
            this.Shutdown += new System.EventHandler(AppAddIn_Shutdown);
        }

        // 編集タイプ追加削除
        private void AddParameters(Command command,EditType etype)
        {
            // グループを追加する
            command.ParameterGroups.Add(ParameterItemType.ListParameter, 0, "編集タイプ");

            ListParameterItem editTypeParam = (ListParameterItem)command.GetParameterItemByID(0);
            editTypeParam.Description = "頂点の追加／削除を指定します。";
            string[] editTypeItems = {"追加","削除"};
            editTypeParam.Items = editTypeItems;
           
            // The dependent groups are added before the selection is set, so the add layout is
            // already in place when the list shows the add choice.
            AddParametersSub(command, etype);
            editTypeParam.SelectedIndex = (int)EditType.EditTypeAdd;
        }

        // 編集タイプの追加、削除に応じたパラメータ
        private void AddParametersSub(Command command, EditType editType)
        {
            switch (editType)
            {
                case EditType.EditTypeAdd:
                    // 追加

                    // グループを追加する
                    CommandParameterGroup lineShapeParamGroup = command.ParameterGroups.Add(ParameterItemType.ShapeParameter, 1, "図形 ");

                    ShapeParameterItem lineShapeParam = (ShapeParameterItem)lineShapeParamGroup.CurrentItem;
                    // Lines are accepted as well as polylines; when the edit runs, a line is
                    // replaced by a new three-point polyline.
                    lineShapeParam.ShapeTypeFilter = ShapeTypeFilters.Line | ShapeTypeFilters.Polyline;
                    lineShapeParam.Description = "線または連続線を指定します。";

                    // グループを追加する
                    command.ParameterGroups.Add(ParameterItemType.ListParameter, 2, "追加位置");

                    ListParameterItem addPosParam = (ListParameterItem)command.GetParameterItemByID(2);
                    addPosParam.Description = "追加する位置を指定します。";
                    string[] addPosItemsParam = { "始点", "中間", "終点" };
                    addPosParam.Items = addPosItemsParam;

                    AddParametersAddSub(command, AddType.AddTypeMiddle);
                    // Middle is the initial position, so group ID 3 is present and the add layout
                    // starts with five groups.
                    addPosParam.SelectedIndex = (int)AddType.AddTypeMiddle;

                    break;

                case EditType.EditTypeDelete:
                default:
                    // 削除

                    // グループを追加する
                    CommandParameterGroup deleteLineShapeParamGroup = command.ParameterGroups.Add(ParameterItemType.ShapeParameter, 5, "図形 ");

                    ShapeParameterItem deleteLineShapeParam = (ShapeParameterItem)deleteLineShapeParamGroup.CurrentItem;
                    deleteLineShapeParam.ShapeTypeFilter = ShapeTypeFilters.Polyline;
                    deleteLineShapeParam.Description = "連続線を指定します。";

                    // グループを追加する
                    CommandParameterGroup deletePointGroup = command.ParameterGroups.Add(ParameterItemType.PointParameter, 6, "削除点");

                    PointParameterItem deletePointParam = (PointParameterItem)command.GetParameterItemByID(6);
                    deletePointParam.Description = "削除する頂点を指定します。";

                    // ID 7 is an item inside point group ID 6, not a group of its own, so the
                    // delete layout has three groups and a vertex can be given either by point or
                    // by number.
                    IntegerParameterItem vertexNumberParam = (IntegerParameterItem)deletePointGroup.Items.Add(ParameterItemType.IntegerParameter, 7, "頂点番号");
                    vertexNumberParam.Description = "削除する頂点の番号を指定します。";
                    break;
            }
        }

        // 追加位置の選択に応じたパラメータの表示
        private void AddParametersAddSub(Command command, AddType addType)
        {
            switch (addType)
            {
                case AddType.AddTypeMiddle:
                    // グループを追加する
                    command.ParameterGroups.Add(ParameterItemType.IntegerParameter, 3, "頂点番号");
                    IntegerParameterItem vertexNumberParam = (IntegerParameterItem)command.GetParameterItemByID(3);
                    vertexNumberParam.Description = "追加する頂点の番号を指定します。";
                    break;

                case AddType.AddTypeStart:
                    break;

                case AddType.AddTypeEnd:
                    break;
            }

            // グループを追加する
            command.ParameterGroups.Add(ParameterItemType.PointParameter, 4, "追加点");

            // The point group ID 4 is always added last: at index 3 for start and end, and at
            // index 4 for middle. checkParam relies on this when it removes groups by index.
            PointParameterItem point2dParam = (PointParameterItem)command.GetParameterItemByID(4);
            point2dParam.Description = "追加する頂点を指定します。";
        }

        // マクロコマンド：「連続線編集」コマンドを実行する
        private void MacroCommand()
        {
            // 「連続線編集」コマンドを実行する
            CommandManager.ExecuteCommand(PolylineCommandName);
        }
    }

}
