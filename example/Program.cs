// RootPro CAD の代わりにアドインを読み込み、1行に1つの利用者の操作を行って、その結果を表示する
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RCAddInEditPolylineCS;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Command;
using RootPro.RootProCAD.Geometry;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            // Both console streams use UTF-8 without a byte-order mark, so non-ASCII macro names
            // typed on input can match the registered keys, and output starts with no BOM.
            Console.InputEncoding = new UTF8Encoding(false);
            Console.OutputEncoding = new UTF8Encoding(false);

            CadApplication cad = new CadApplication();
            AppAddIn addIn = new AppAddIn();
            // LoadAddIn hands the add-in this host and then calls its FinishInitialization, so the
            // macro list printed next shows what the add-in registered while loading.
            cad.LoadAddIn(addIn);
            Console.WriteLine("macros: " + string.Join(", ", cad.CommandManager.MacroCommandNames));
            ShapeCollection shapes = cad.ActiveDocument.CurrentDrawing.Shapes;

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // runs of it, so "point  4   5,0" gives three words and a blank line gives none.
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Console.WriteLine("> " + line);

                // This is read before the switch, so list, shape, point and int act on the command
                // running when the line starts; with none running, command is null, the Enter call
                // throws, and the catch prints the error.
                Command command = cad.CommandManager.RunningCommand;
                // This stays None for lines that enter no parameter and for lines that throw, so
                // Print reports a rejection only when an Enter call returned Failed.
                CommandState state = CommandState.None;
                try
                {
                    switch (words[0])
                    {
                        case "line":
                            shapes.Add(ShapeFactory.CreateLine(ParsePoint(words[1]), ParsePoint(words[2])));
                            break;
                        case "polyline":
                            // Every word after the keyword is a vertex, so "polyline 0,0 10,0
                            // 10,10" adds a polyline with three vertices.
                            shapes.AddPolyline(words.Skip(1).Select(ParsePoint).ToArray());
                            break;
                        case "macro":
                            cad.CommandManager.RunMacroCommand(words[1]);
                            break;
                        case "list":
                            state = command.EnterList(int.Parse(words[1]), int.Parse(words[2]));
                            break;
                        case "shape":
                            // The drawing number is 1-based, as Print lists it, so "shape 1 2 5,0"
                            // enters the second shape into parameter 1, picked at (5,0).
                            state = command.EnterShape(int.Parse(words[1]), shapes[int.Parse(words[2]) - 1], ParsePoint(words[3]));
                            break;
                        case "point":
                            state = command.EnterPoint(int.Parse(words[1]), ParsePoint(words[2]));
                            break;
                        case "int":
                            state = command.EnterInteger(int.Parse(words[1]), int.Parse(words[2]));
                            break;
                        case "end":
                            cad.CommandManager.EndCommand();
                            break;
                        default:
                            Console.WriteLine("unknown input");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any parse, index, lookup or cast failure in the action is reported here, and
                    // the loop carries on with the next line.
                    Console.WriteLine("error: " + ex.Message);
                }
                Print(cad, state);
            }

            cad.UnloadAddIn(addIn);
            Console.WriteLine("macros: " + string.Join(", ", cad.CommandManager.MacroCommandNames));
        }

        // 図面、実行中のコマンドのパネル、スナップ、入力の拒否を表示する
        private static void Print(CadApplication cad, CommandState state)
        {
            ShapeCollection shapes = cad.ActiveDocument.CurrentDrawing.Shapes;
            for (int i = 0; i < shapes.Count; i++)
            {
                LineShape line = shapes[i] as LineShape;
                // Any shape that is not a LineShape is cast to PolylineShape, so this listing
                // expects only those two kinds in the drawing.
                IEnumerable<Point2d> points = line != null ? new[] { line.StartPoint, line.EndPoint } : ((PolylineShape)shapes[i]).Points;
                Console.WriteLine("shape {0}: {1} {2}", i + 1, line != null ? "line" : "polyline", string.Join(" ", points.Select(Text)));
            }

            Command command = cad.CommandManager.RunningCommand;
            if (command != null)
            {
                Console.WriteLine("command " + command.Name + ":");
                foreach (CommandParameterGroup group in command.ParameterGroups)
                {
                    foreach (CommandParameterItem item in group.Items)
                    {
                        // IsEmpty is checked first because an empty list item has index -1, which
                        // cannot be indexed, and an empty shape item holds a null shape.
                        Console.WriteLine("  [{0}] {1}: {2}", item.ID, item.Name.Trim(), item.IsEmpty ? "(empty)" : Value(item, shapes));
                    }
                }
            }
            Console.WriteLine("shape snap: {0} {1}", cad.Settings.EnableShapeSnap ? "on" : "off", cad.Settings.ShapeSnapTypes);
            if (state == CommandState.Failed) Console.WriteLine("rejected");
        }

        private static string Value(CommandParameterItem item, ShapeCollection shapes)
        {
            if (item is ListParameterItem list) return list.Items[list.SelectedIndex];
            // IndexOf plus 1 gives the number used in the shape listing; a picked shape no longer
            // in the drawing gives IndexOf -1 and prints as shape 0.
            if (item is ShapeParameterItem shape) return "shape " + (shapes.IndexOf(shape.Shape.Shape) + 1) + " at " + Text(shape.PickPoint);
            if (item is PointParameterItem point) return Text(point.Point);
            return ((IntegerParameterItem)item).Value.ToString();
        }

        /// <summary>
        /// The text must be "x,y" with no spaces, since words are already split on whitespace; the
        /// invariant culture makes "2.5,3" parse the same under any locale, and text without a
        /// comma throws.
        /// </summary>
        private static Point2d ParsePoint(string text)
        {
            string[] xy = text.Split(',');
            return new Point2d(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
        }

        private static string Text(Point2d point)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", point.X, point.Y);
        }
    }
}
