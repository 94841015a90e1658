// RootPro CAD の代わり（スタンドイン）: コマンド、パラメータ、マクロ
using System;
using System.Collections.Generic;
using RootPro.RootProCAD.Geometry;

namespace RootPro.RootProCAD.Command
{
    public delegate void MacroCommandCallback();
    public delegate void CommandBeginEventHandler(object sender, CommandBeginEventArgs e);
    public delegate void CommandParameterChangedEventHandler(object sender, CommandParameterChangedEventArgs e);

    public class CommandBeginEventArgs : EventArgs
    {
    }

    // パラメータ変更後のコマンドの状態
    public enum CommandState
    {
        None,
        Failed,
        Restart
    }

    public class CommandParameterChangedEventArgs : EventArgs
    {
        public CommandParameterChangedEventArgs(int parameterID)
        {
            ParameterID = parameterID;
        }

        public int ParameterID { get; }
        public CommandState CommandState { get; set; }
    }

    public enum ParameterItemType
    {
        ListParameter,
        ShapeParameter,
        PointParameter,
        IntegerParameter
    }

    // パラメータ
    public abstract class CommandParameterItem
    {
        public int ID { get; private set; }
        public string Name { get; private set; }
        public string Description { get; set; }
        public abstract bool IsEmpty { get; }
        public abstract void SetEmpty();

        internal static CommandParameterItem Create(ParameterItemType type, int id, string name)
        {
            CommandParameterItem item;
            switch (type)
            {
                case ParameterItemType.ListParameter:
                    item = new ListParameterItem();
                    break;
                case ParameterItemType.ShapeParameter:
                    item = new ShapeParameterItem();
                    break;
                case ParameterItemType.PointParameter:
                    item = new PointParameterItem();
                    break;
                default:
                    item = new IntegerParameterItem();
                    break;
            }
            item.ID = id;
            item.Name = name;
            return item;
        }
    }

    public class ListParameterItem : CommandParameterItem
    {
        public string[] Items { get; set; }
        public int SelectedIndex { get; set; } = -1;

        public override bool IsEmpty
        {
            get { return SelectedIndex < 0; }
        }

        public override void SetEmpty()
        {
            SelectedIndex = -1;
        }
    }

    // 指示された図形（未入力なら Shape は null）
    public class PickedShape
    {
        public Shape Shape { get; internal set; }
    }

    public class ShapeParameterItem : CommandParameterItem
    {
        public ShapeTypeFilters ShapeTypeFilter { get; set; }
        public PickedShape Shape { get; } = new PickedShape();
        public Point2d PickPoint { get; internal set; }

        public override bool IsEmpty
        {
            get { return Shape.Shape == null; }
        }

        public override void SetEmpty()
        {
            Shape.Shape = null;
        }
    }

    public class PointParameterItem : CommandParameterItem
    {
        private Point2d? point;

        public Point2d Point
        {
            get { return point.GetValueOrDefault(); }
            internal set { point = value; }
        }

        public override bool IsEmpty
        {
            get { return point == null; }
        }

        public override void SetEmpty()
        {
            point = null;
        }
    }

    public class IntegerParameterItem : CommandParameterItem
    {
        private int? value;

        public int Value
        {
            get { return value.GetValueOrDefault(); }
            set { this.value = value; }
        }

        public override bool IsEmpty
        {
            get { return value == null; }
        }

        public override void SetEmpty()
        {
            value = null;
        }
    }

    // パラメータグループ（パネルの1行）
    public class CommandParameterGroup
    {
        public CommandParameterItemCollection Items { get; } = new CommandParameterItemCollection();
        public CommandParameterItem CurrentItem { get; internal set; }
    }

    public class CommandParameterItemCollection : List<CommandParameterItem>
    {
        public CommandParameterItem Add(ParameterItemType type, int id, string name)
        {
            CommandParameterItem item = CommandParameterItem.Create(type, id, name);
            Add(item);
            return item;
        }
    }

    public class CommandParameterGroupCollection : List<CommandParameterGroup>
    {
        // その種類と ID のパラメータを1つ持つグループを追加する
        public CommandParameterGroup Add(ParameterItemType type, int id, string name)
        {
            CommandParameterGroup group = new CommandParameterGroup();
            group.CurrentItem = group.Items.Add(type, id, name);
            Add(group);
            return group;
        }
    }

    public class Command
    {
        private int currentParameterGroupIndex;

        public string Name { get; set; }
        public CommandParameterGroupCollection ParameterGroups { get; } = new CommandParameterGroupCollection();

        public event CommandBeginEventHandler Begin;
        public event EventHandler End;
        public event CommandParameterChangedEventHandler ParameterChanged;

        public int CurrentParameterGroupIndex
        {
            get { return Math.Min(currentParameterGroupIndex, ParameterGroups.Count - 1); }
        }

        // パネルにない ID なら null
        public CommandParameterItem GetParameterItemByID(int id)
        {
            foreach (CommandParameterGroup group in ParameterGroups)
            {
                CommandParameterItem item = group.Items.Find(i => i.ID == id);
                if (item != null) return item;
            }
            return null;
        }

        public void MoveToNextParameter()
        {
            currentParameterGroupIndex = Math.Min(CurrentParameterGroupIndex + 1, ParameterGroups.Count - 1);
        }

        internal void OnBegin()
        {
            Begin?.Invoke(this, new CommandBeginEventArgs());
        }

        internal void OnEnd()
        {
            End?.Invoke(this, EventArgs.Empty);
        }

        // ホスト側: 利用者の入力
        // 選択が変わらなければ通知しない
        public CommandState EnterList(int id, int index)
        {
            ListParameterItem item = (ListParameterItem)GetParameterItemByID(id);
            if (item.SelectedIndex == index) return CommandState.None;
            item.SelectedIndex = index;
            return Enter(item);
        }

        // 図形の種類がフィルタに合わなければ指示できない
        public CommandState EnterShape(int id, Shape shape, Point2d pickPoint)
        {
            ShapeParameterItem item = (ShapeParameterItem)GetParameterItemByID(id);
            if ((item.ShapeTypeFilter & shape.TypeFilter) == 0) return CommandState.Failed;
            item.Shape.Shape = shape;
            item.PickPoint = pickPoint;
            return Enter(item);
        }

        public CommandState EnterPoint(int id, Point2d point)
        {
            PointParameterItem item = (PointParameterItem)GetParameterItemByID(id);
            item.Point = point;
            return Enter(item);
        }

        public CommandState EnterInteger(int id, int value)
        {
            IntegerParameterItem item = (IntegerParameterItem)GetParameterItemByID(id);
            item.Value = value;
            return Enter(item);
        }

        // グループを入力中にし、変更を通知する。Failed はその入力を、Restart はリスト以外の入力を空にする
        private CommandState Enter(CommandParameterItem item)
        {
            currentParameterGroupIndex = ParameterGroups.FindIndex(g => g.Items.Contains(item));
            ParameterGroups[currentParameterGroupIndex].CurrentItem = item;
            CommandParameterChangedEventArgs e = new CommandParameterChangedEventArgs(item.ID);
            ParameterChanged?.Invoke(this, e);
            if (e.CommandState == CommandState.Failed) item.SetEmpty();
            if (e.CommandState == CommandState.Restart)
            {
                foreach (CommandParameterGroup group in ParameterGroups)
                {
                    foreach (CommandParameterItem other in group.Items)
                    {
                        if (!(other is ListParameterItem)) other.SetEmpty();
                    }
                }
            }
            return e.CommandState;
        }
    }

    public class CommandManager
    {
        private readonly Dictionary<string, MacroCommandCallback> macroCommands = new Dictionary<string, MacroCommandCallback>();
        private readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();

        public void AddMacroCommand(string name, MacroCommandCallback callback)
        {
            macroCommands[name] = callback;
        }

        public void RemoveMacroCommand(MacroCommandCallback callback)
        {
            foreach (KeyValuePair<string, MacroCommandCallback> macro in macroCommands)
            {
                if (macro.Value.Equals(callback))
                {
                    macroCommands.Remove(macro.Key);
                    return;
                }
            }
        }

        public Command AddCommand(string name)
        {
            Command command = new Command();
            commands[name] = command;
            return command;
        }

        // 実行中のコマンドを終了してから開始する
        public void ExecuteCommand(string name)
        {
            EndCommand();
            RunningCommand = commands[name];
            RunningCommand.OnBegin();
        }

        // ホスト側: マクロの一覧と実行、実行中のコマンドとその終了
        public IEnumerable<string> MacroCommandNames
        {
            get { return macroCommands.Keys; }
        }

        public void RunMacroCommand(string name)
        {
            macroCommands[name]();
        }

        public Command RunningCommand { get; private set; }

        public void EndCommand()
        {
            Command command = RunningCommand;
            RunningCommand = null;
            command?.OnEnd();
        }
    }
}
