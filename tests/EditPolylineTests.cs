/*
 * Drives the add-in through the stub host the way a user would. Each test starts with the add-in
 * loaded and its macro running, then enters list, shape, point and integer parameters by ID. It
 * checks the polyline vertices, panel layout, returned states and snap settings that result. Item
 * 0 picks the edit type (0 add, 1 delete). When adding, 2 is the position (0 start, 1 middle, 2
 * end), 1 the shape, 3 the vertex number and 4 the point. When deleting, 5 is the shape, 6 the
 * point and 7 the number.
 */
using System.Linq;
using RCAddInEditPolylineCS;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Command;
using RootPro.RootProCAD.Geometry;
using Xunit;

namespace Tests
{
    // RootPro CAD の代わりに AppAddIn を読み込み、「連続線編集」を利用者のように操作する
    public class EditPolylineTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own host, add-in,
        /// empty drawing and freshly started command.
        /// </summary>
        private readonly CadApplication cad = new CadApplication();
        private readonly AppAddIn addIn = new AppAddIn();
        private readonly Command command;

        public EditPolylineTests()
        {
            cad.LoadAddIn(addIn);
            cad.CommandManager.RunMacroCommand("連続線編集");
            command = cad.CommandManager.RunningCommand;
        }

        private ShapeCollection Shapes
        {
            get { return cad.ActiveDocument.CurrentDrawing.Shapes; }
        }

        private static Point2d P(double x, double y)
        {
            return new Point2d(x, y);
        }

        private PolylineShape Polyline(params Point2d[] points)
        {
            return Shapes.AddPolyline(points);
        }

        private int[] PanelIDs()
        {
            // Flattens the groups in panel order, so the array shows both which items are on the
            // panel and in what order.
            return command.ParameterGroups.SelectMany(g => g.Items).Select(i => i.ID).ToArray();
        }

        private CommandParameterItem Item(int id)
        {
            return command.GetParameterItemByID(id);
        }

        [Fact]
        public void LoadRegistersMacroAndPanel_MacroRunsCommand_UnloadRemovesMacro()
        {
            Assert.Equal(new[] { "連続線編集" }, cad.CommandManager.MacroCommandNames);
            Assert.Equal("連続線編集", command.Name);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, PanelIDs());
            Assert.Equal(0, ((ListParameterItem)Item(0)).SelectedIndex);
            Assert.Equal(1, ((ListParameterItem)Item(2)).SelectedIndex);
            Assert.Equal(ShapeTypeFilters.Line | ShapeTypeFilters.Polyline, ((ShapeParameterItem)Item(1)).ShapeTypeFilter);

            cad.UnloadAddIn(addIn);
            Assert.Empty(cad.CommandManager.MacroCommandNames);
        }

        [Theory]
        [InlineData(0, -5, 0, 0)]
        [InlineData(1, 5, 0, 1)]
        [InlineData(2, 15, 0, 2)]
        public void AddToLine_ReplacesItWithThreePointPolyline(int addPosition, double x, double y, int index)
        {
            // Trace for the first case: the line (0,0)-(10,0) becomes (-5,0),(0,0),(10,0), with
            // the new point at index 0; position 1 with (5,0) lands at index 1, and position 2
            // with (15,0) at index 2.
            Shapes.Add(ShapeFactory.CreateLine(P(0, 0), P(10, 0)));
            command.EnterList(2, addPosition);
            command.EnterShape(1, Shapes[0], P(5, 0));

            // 端点は拒否される
            command.EnterPoint(4, P(10, 0));
            // The rejection empties item 4 and leaves the line in place.
            Assert.True(Item(4).IsEmpty);
            Assert.IsType<LineShape>(Shapes[0]);

            Assert.Equal(CommandState.Restart, command.EnterPoint(4, P(x, y)));
            // The line is replaced by the polyline, leaving one shape in the drawing.
            PolylineShape polyline = Assert.IsType<PolylineShape>(Assert.Single(Shapes));
            Assert.Equal(3, polyline.PointCount);
            Assert.Equal(P(x, y), polyline.Points[index]);
        }

        [Fact]
        public void AddToPolylineMiddle_ProposesPickedSegmentAndInsertsBeforeIt()
        {
            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(10, 10));
            command.EnterShape(1, polyline, P(10, 5));
            // The pick (10,5) lies on the second segment, so 2 is proposed, and the point is then
            // inserted at index 2, between (10,0) and (10,10).
            Assert.Equal(2, ((IntegerParameterItem)Item(3)).Value);

            command.EnterPoint(4, P(12, 5));
            Assert.Equal(new[] { P(0, 0), P(10, 0), P(12, 5), P(10, 10) }, polyline.Points);
            // A Restart from the stub's Enter empties every non-list item, so the shape, number
            // and point must be entered again for the next edit, while the list choices stay.
            Assert.True(Item(1).IsEmpty && Item(3).IsEmpty && Item(4).IsEmpty);
        }

        [Fact]
        public void DeleteByPoint_RemovesThatVertex()
        {
            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(10, 10));
            command.EnterList(0, 1);
            command.EnterShape(5, polyline, P(5, 0));
            // (10,0) is a vertex of the picked polyline, so entering it deletes that vertex at
            // once.
            Assert.Equal(CommandState.Restart, command.EnterPoint(6, P(10, 0)));
            Assert.Equal(new[] { P(0, 0), P(10, 10) }, polyline.Points);
        }

        [Fact]
        public void SwitchEditType_RebuildsPanelAndRestoresUserSnap()
        {
            cad.Settings.EnableShapeSnap = true;
            cad.Settings.ShapeSnapTypes = ShapeSnapTypes.None;

            command.EnterList(0, 1);
            Assert.Equal(new[] { 0, 5, 6, 7 }, PanelIDs());
            Assert.Equal(new[] { 6, 7 }, command.ParameterGroups[2].Items.Select(i => i.ID));
            Assert.Equal(ShapeTypeFilters.Polyline, ((ShapeParameterItem)Item(5)).ShapeTypeFilter);
            // Delete mode expects point snapping; switching back to add restores the user's own
            // setting of snap on with no snap types.
            Assert.Equal(ShapeSnapTypes.Point, cad.Settings.ShapeSnapTypes);

            command.EnterList(0, 0);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, PanelIDs());
            Assert.True(cad.Settings.EnableShapeSnap);
            Assert.Equal(ShapeSnapTypes.None, cad.Settings.ShapeSnapTypes);

            // 削除中のままコマンドを終了しても戻る
            command.EnterList(0, 1);
            cad.CommandManager.EndCommand();
            Assert.True(cad.Settings.EnableShapeSnap);
            Assert.Equal(ShapeSnapTypes.None, cad.Settings.ShapeSnapTypes);

            // 削除のまま再開するとまたスナップする
            cad.Settings.EnableShapeSnap = false;
            cad.CommandManager.RunMacroCommand("連続線編集");
            Assert.True(cad.Settings.EnableShapeSnap);
            Assert.Equal(ShapeSnapTypes.Point, cad.Settings.ShapeSnapTypes);
        }

        [Theory]
        [InlineData(0, -5, 0, 0)]
        [InlineData(2, 10, 20, 3)]
        public void AddToPolylineStartOrEnd_HasNoVertexNumber(int addPosition, double x, double y, int index)
        {
            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(10, 10));
            command.EnterList(2, addPosition);
            // At the start or end no vertex number applies, so item 3 leaves the panel and returns
            // once the position is middle again.
            Assert.Equal(new[] { 0, 1, 2, 4 }, PanelIDs());

            command.EnterShape(1, polyline, P(5, 0));
            command.EnterPoint(4, P(x, y));
            Assert.Equal(4, polyline.PointCount);
            Assert.Equal(P(x, y), polyline.Points[index]);

            command.EnterList(2, 1);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, PanelIDs());
        }

        [Fact]
        public void TypedVertexNumber_BelowOneFails_PastEndIsClamped()
        {
            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(10, 10));
            // Number 0 fails and, through the stub's Failed handling, empties item 3.
            Assert.Equal(CommandState.Failed, command.EnterInteger(3, 0));
            Assert.True(Item(3).IsEmpty);

            command.EnterInteger(3, 3);
            command.EnterShape(1, polyline, P(5, 0));
            // The typed 3 is kept instead of the pick's proposal, but for three vertices the point
            // still goes to index 2, before the last vertex.
            Assert.Equal(3, ((IntegerParameterItem)Item(3)).Value);
            command.EnterPoint(4, P(20, 20));
            Assert.Equal(new[] { P(0, 0), P(10, 0), P(20, 20), P(10, 10) }, polyline.Points);
        }

        [Theory]
        [InlineData(0, 10, 0)]
        [InlineData(1, 10, 10)]
        [InlineData(1, 10, 0)]
        [InlineData(2, 10, 0)]
        public void AddPointEqualToNeighbouringVertex_IsRejected(int addPosition, double x, double y)
        {
            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(10, 10));
            command.EnterList(2, addPosition);
            command.EnterShape(1, polyline, P(10, 5));
            command.EnterPoint(4, P(x, y));
            // Each case's point coincides with a vertex of the polyline; the entry is emptied and
            // no vertex is added.
            Assert.True(Item(4).IsEmpty);
            Assert.Equal(3, polyline.PointCount);
        }

        [Fact]
        public void DeleteByNumber_NegativeFails_PastEndIsClamped()
        {
            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(10, 10), P(0, 10));
            command.EnterList(0, 1);
            command.EnterShape(5, polyline, P(5, 0));
            Assert.Equal(CommandState.Failed, command.EnterInteger(7, -1));
            Assert.Equal(4, polyline.PointCount);

            command.EnterInteger(7, 9);
            // 9 is past the last index 3, so the last vertex (0,10) is removed.
            Assert.Equal(new[] { P(0, 0), P(10, 0), P(10, 10) }, polyline.Points);

            // The Restart after the deletion emptied the shape item, so the polyline is picked
            // again; 0 then removes the first vertex, so delete numbers count from 0.
            command.EnterShape(5, polyline, P(5, 0));
            command.EnterInteger(7, 0);
            Assert.Equal(new[] { P(10, 0), P(10, 10) }, polyline.Points);
        }

        [Fact]
        public void DeletePolylineWithFewerThanThreeDistinctPoints_Fails()
        {
            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(0, 0));
            command.EnterList(0, 1);
            // (0,0),(10,0),(0,0) has only two distinct points, so the shape is refused and item 5
            // is emptied.
            Assert.Equal(CommandState.Failed, command.EnterShape(5, polyline, P(5, 0)));
            Assert.True(Item(5).IsEmpty);
        }

        [Fact]
        public void DeletePointThatIsNoVertex_FailsBeforeOrAfterPolyline()
        {
            command.EnterList(0, 1);
            // With no polyline in the drawing, no point can be a vertex.
            Assert.Equal(CommandState.Failed, command.EnterPoint(6, P(10, 10)));

            PolylineShape polyline = Polyline(P(0, 0), P(10, 0), P(10, 10));
            // (5,0) lies on the polyline but is not a vertex.
            Assert.Equal(CommandState.Failed, command.EnterPoint(6, P(5, 0)));
            Assert.True(Item(6).IsEmpty);

            // 頂点なら図形より先に指定できる
            Assert.Equal(CommandState.None, command.EnterPoint(6, P(10, 10)));
            command.EnterShape(5, polyline, P(5, 0));
            // The point entered earlier is kept, so picking the shape completes the deletion of
            // (10,10).
            Assert.Equal(new[] { P(0, 0), P(10, 0) }, polyline.Points);

            command.EnterShape(5, Polyline(P(0, 0), P(10, 0), P(10, 10)), P(5, 0));
            // The first polyline is now (0,0),(10,0); (5,0) is no vertex of the newly picked
            // polyline, so the point fails.
            Assert.Equal(CommandState.Failed, command.EnterPoint(6, P(5, 0)));
        }
    }
}
