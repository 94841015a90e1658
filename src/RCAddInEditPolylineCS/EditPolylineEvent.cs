/*
 * Handles the edit-polyline command at run time. command_Begin attaches command_ParameterChanged
 * and, in delete mode, saves the user's snap settings and turns on point snapping; command_End
 * undoes both. Every parameter change goes through checkParam, which rebuilds the parameter groups
 * when the edit type or add position changes, validates the shape, point and vertex number, and
 * returns true only when an edit can run. editLine then inserts or removes one vertex, or replaces
 * a line with a three-point polyline, inside one undo unit opened by the change handler.
 * Parameters are read by the fixed IDs 0 to 7 of the layouts built at startup.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;



using RootPro.RootProCAD.Command;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Geometry;

namespace RCAddInEditPolylineCS
{
    public sealed partial class AppAddIn
    {
        // コマンド開始時のイベントハンドラ
        private void command_Begin(object sender, CommandBeginEventArgs e)
        {
            // イベントハンドラを登録する
            Command command = (Command)sender;
            // Subscribed for each run and removed in command_End, so parameter changes are handled
            // only while this command is active.
            command.ParameterChanged += new CommandParameterChangedEventHandler(command_ParameterChanged);

            // 指示図形スナップ処理開始
            ListParameterItem editTypeParam = (ListParameterItem)command.GetParameterItemByID(0);
            // Snap setup here depends on the mode the command starts in; later switches between
            // add and delete are handled in checkParam.
            if (editTypeParam.SelectedIndex == (int)EditType.EditTypeDelete)
            {
                // Saving first lets pointingSnapEnd put back the user's own settings when the
                // command ends or leaves delete mode.
                userSnapSave();
                pointingSnapStart();
            }
        }

        // コマンド終了時のイベントハンドラ
        private void command_End(object sender, EventArgs e)
        {
            // イベントハンドラを解除する
            Command command = (Command)sender;
            command.ParameterChanged -= new CommandParameterChangedEventHandler(command_ParameterChanged);

            // 指示図形スナップ処理終了
            ListParameterItem editTypeParam = (ListParameterItem)command.GetParameterItemByID(0);
            // Snapping is restored only if the command ends in delete mode, which is the mode
            // where pointingSnapStart was called.
            if (editTypeParam.SelectedIndex == (int)EditType.EditTypeDelete)
            {
                pointingSnapEnd();
            }
    
        }

        // パラメータ変更イベントハンドラ
        private void command_ParameterChanged(object sender, CommandParameterChangedEventArgs e)
        {
            // アクティブドキュメントを取得する
            Document document = ActiveDocument;

            // パラメータ変更処理開始
            Command command = (Command)sender;

            // Stays false when checkParam throws, so an error shown in the message box also skips
            // the edit.
            bool chkParam = false;
            try
            {
                chkParam = checkParam(command, e); // パラメータチエック
            }
            catch (Exception ex)
            {
                MessageBox.Show("パラメータチェックエラー\n" + ex.Message);
            }

            // False means the input is incomplete or invalid, or the groups were just rebuilt;
            // nothing is edited and no undo unit is opened.
            if (! chkParam)
                return; // 未入力パラメータあり

            // Undo処理開始
            document.UndoManager.BeginUndoUnit();

            // 計測開始
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // 図形の編集
            try
            {
                // Exceptions from the edit are caught here, so EndUndoUnit below is still reached
                // after a failed edit and the unit is always closed.
                editLine(command);
            }
            catch (Exception ex)
            {
                MessageBox.Show("作図エラー\n" + ex.Message);
            }

            e.CommandState = CommandState.Restart;  // IDを変更しないでパラメータ変更処理を続行する(パラメータ変更によるイベント再発生を抑止する)
            // Detaching and then attaching again leaves a single subscription if one was present
            // before.
            command.ParameterChanged -= new CommandParameterChangedEventHandler(command_ParameterChanged);
            command.ParameterChanged += new CommandParameterChangedEventHandler(command_ParameterChanged);

            // 計測終了
            sw.Stop();

            // Undo処理終了
            document.UndoManager.EndUndoUnit();

        }

        // 頂点編集
        private bool checkParam(Command command, CommandParameterChangedEventArgs e)
        {
            int retval;

            // This is the ID of the item that just changed, and it selects which checks below
            // apply.
            int parameterID = e.ParameterID;
            // All eight items are fetched up front by ID; each branch uses only the items of the
            // layout it acts on.
            ListParameterItem editTypeParam = (ListParameterItem)command.GetParameterItemByID(0);    // 編集タイプ
            ShapeParameterItem lineShapeParam = (ShapeParameterItem)command.GetParameterItemByID(1);    // 線図形
            ListParameterItem addPosParam = (ListParameterItem)command.GetParameterItemByID(2);    // 追加位置
            IntegerParameterItem vertexNumberParam = (IntegerParameterItem)command.GetParameterItemByID(3); //頂点番号
            PointParameterItem point2dParam = (PointParameterItem)command.GetParameterItemByID(4);    // 点
            ShapeParameterItem deleteLineShapeParam = (ShapeParameterItem)command.GetParameterItemByID(5);    // 線図形(削除)
            PointParameterItem deletePointParam = (PointParameterItem)command.GetParameterItemByID(6);    // 点(削除)
            IntegerParameterItem deleteVertexNumberParam = (IntegerParameterItem)command.GetParameterItemByID(7); //頂点番号(削除)

            // 先頭IDがnoDataのまま来たら
            switch (parameterID)
            {
                // An item that changed to empty gives nothing to check or edit, so processing
                // stops at once.
                case 1:
                    if (lineShapeParam.IsEmpty) return false;
                    break;
                case 3:
                    if (vertexNumberParam.IsEmpty) return false;
                    break;
                case 4:
                    if (point2dParam.IsEmpty) return false;
                    break;
                case 5:
                    if (deleteLineShapeParam.IsEmpty) return false;
                    break;
                case 6:
                    if (deletePointParam.IsEmpty) return false;
                    break;
                case 7:
                    if (deleteVertexNumberParam.IsEmpty) return false;
                    break;

                default:
                    break;
            }

            //編集タイプ未入力
            if (editTypeParam.IsEmpty)
                return false;

            // 編集タイプによって分岐
            EditType editType = (EditType)editTypeParam.SelectedIndex;

            // A change of edit type only rebuilds the groups and always returns false, so no edit
            // runs on the same event.
            if(parameterID == 0) // 編集タイプ
            {
                // 図形選択の表示
                if (editTypeParam.SelectedIndex == (int)EditType.EditTypeAdd)
                {
                    // Leaving delete mode restores the snap settings saved when delete mode was
                    // entered.
                    pointingSnapEnd();
                    deleteLineShapeParam.SetEmpty();
                    deletePointParam.SetEmpty();
                    deleteVertexNumberParam.SetEmpty();

                    // The delete layout has three groups (IDs 0, 5 and 6). Removing index 2 before
                    // index 1 keeps the lower index valid and leaves only the edit-type group.
                    command.ParameterGroups.RemoveAt(2);
                    command.ParameterGroups.RemoveAt(1);

                    AddParametersSub(command, EditType.EditTypeAdd);
                }
                else
                {
                    // スナップ処理開始
                    userSnapSave();
                    // The settings are saved just before point snapping is switched on, so they
                    // can be restored later.
                    pointingSnapStart();

                    lineShapeParam.SetEmpty();
                    point2dParam.SetEmpty();
                    // 両方
                    if (command.ParameterGroups.Count == 5)
                    {
                        // vertexNumberParam
                        vertexNumberParam.SetEmpty();
                        // Five groups means the middle layout, with the vertex-number group at
                        // index 3 and the point group at index 4; the start and end layout has
                        // four groups.
                        command.ParameterGroups.RemoveAt(4);
                    }

                    // Removing from the highest index down clears indexes 3, 2 and 1, leaving only
                    // the edit-type group before the delete layout is added.
                    command.ParameterGroups.RemoveAt(3);
                    command.ParameterGroups.RemoveAt(2);
                    command.ParameterGroups.RemoveAt(1);

                    AddParametersSub(command, EditType.EditTypeDelete);
                }
                return false;
            }

            switch(editType)
            {
                // 追加
                case EditType.EditTypeAdd:

                    // Read for all the add checks below; when ID 1 changed, the first switch has
                    // already ensured that the shape is set.
                    Shape shp = lineShapeParam.Shape.Shape;

                    // 図形選択してる始点の場合  
                    if (parameterID == 1 && addPosParam.SelectedIndex == (int)AddType.AddTypeMiddle && vertexNumberParam.IsEmpty)
                    {
                        // 線の場合
                        if (shp is LineShape)
                        {
                            // A line has one segment, so the new point goes between its two ends
                            // at vertex number 1.
                            retval = 1;
                        }

                        // 線ではないほう
                        else
                        {
                            Point2d lnsp = lineShapeParam.PickPoint;
                            // The click point is projected onto the polyline, and the segment
                            // containing the projected point decides where the insertion goes.
                            PointOnShape pos = ((PolylineShape)shp).GetClosestPoint(lnsp);

                            // 一個目より優先で入れる位置を求める
                            int pointCount = ((PolylineShape)shp).PointCount;
                            retval = 0;

                            // Example: a projected point on the segment from Points[2] to
                            // Points[3] stops at i = 2 and gives vertex number 3, placing the new
                            // vertex between those two; if no segment matches, the value stays 0.
                            for (int i = 0; i < pointCount - 1; i++)
                            {
                                Point2d stPoint = ((PolylineShape)shp).Points[i];
                                Point2d edPoint = ((PolylineShape)shp).Points[i + 1];

                                LineShape det = ShapeFactory.CreateLine(stPoint, edPoint);
                                if (det.IsPointOnShape(pos.Point) == true)
                                {
                                    retval = i + 1; // i+1から追加
                                    break;
                                }

                            }   // for (int i = 0; i < pointCount - 1; i++)

                        }

                        // Written into ID 3 only while that item is empty, so a number the user
                        // has typed is kept.
                        vertexNumberParam.Value = retval;

                    } // 始点の場合

                    // A change of add position rebuilds the groups after index 2 to suit the new
                    // position.
                    if (parameterID == 2) // 追加位置
                    {
                        switch (addPosParam.SelectedIndex)
                        {
                            case (int)AddType.AddTypeStart:
                            case (int)AddType.AddTypeEnd:
                                // Five groups means the middle layout; dropping indexes 4 and 3
                                // removes the point and vertex-number groups, and then only the
                                // point group is added back.
                                if (command.ParameterGroups.Count == 5) // 図形選択してる
                                {
                                    //　追加位置が始点と終点の場合,vertexNumberParam.IsEmpty
                                    command.ParameterGroups.RemoveAt(4);
                                    command.ParameterGroups.RemoveAt(3);

                                    AddParametersAddSub(command, (AddType)addPosParam.SelectedIndex);
                                    // 追加点入力中なら移動する
                                    if (!lineShapeParam.IsEmpty) command.MoveToNextParameter();
                                    return false;
                                }

                                // 追加点入力中なら移動する
                                if (!lineShapeParam.IsEmpty) command.MoveToNextParameter();


                                // The layout already has four groups, so checking continues and an
                                // edit can run if shape and point are both set.
                                break;

                            case (int)AddType.AddTypeMiddle:
                            default:
                                // From either layout, removing index 4 if present and then index 3
                                // leaves groups 0 to 2, and the middle layout is rebuilt with five
                                // groups.
                                if (command.ParameterGroups.Count == 5) command.ParameterGroups.RemoveAt(4);
                                command.ParameterGroups.RemoveAt(3);
                                AddParametersAddSub(command, AddType.AddTypeMiddle);

                                // The shape must be picked again, and that pick fills in the
                                // vertex number of the new empty ID 3 item.
                                lineShapeParam.SetEmpty();   // 図形が存在する場合クリア

                                // 追加点入力済なら入力待ちに移動する
                                if (command.CurrentParameterGroupIndex == 2) // 追加位置入力中なら
                                {
                                    command.MoveToNextParameter();
                                    command.MoveToNextParameter();
                                }

                                return false;
                        }
                    }

                    // 自然数以外
                    if (parameterID == 3 && vertexNumberParam.Value < 1)
                    {
                        // The add vertex number counts from 1, because a middle insertion sits
                        // between Points[n-1] and Points[n]; zero or a negative number fails the
                        // step.
                        e.CommandState = CommandState.Failed;
                        return false;
                    }

                    // 図形・座標のいずれかが未入力なら終了
                    if (!((!lineShapeParam.IsEmpty && !point2dParam.IsEmpty) && (addPosParam.SelectedIndex != (int)AddType.AddTypeMiddle || (addPosParam.SelectedIndex == (int)AddType.AddTypeMiddle && !vertexNumberParam.IsEmpty))))
                        return false;

                    // 線上に点がない
                    if (!shp.IsPointOnShape(point2dParam.Point))
                        return true;

                    // 端点
                    if (shp is LineShape)
                    {
                        // Points off the shape were accepted above; a point on the shape is
                        // rejected if it equals a vertex beside the insertion, because that would
                        // duplicate the vertex. It is then cleared so that another point can be
                        // entered.
                        if (!((LineShape)shp).StartPoint.Equals(point2dParam.Point) && !((LineShape)shp).EndPoint.Equals(point2dParam.Point))
                            return true;
                        else
                        {
                            point2dParam.SetEmpty();
                            return false;
                        }
                    }
                    else
                    {
                        PolylineShape polyline = (PolylineShape)shp;
                        // 線または先頭（から）
                        switch (addPosParam.SelectedIndex)
                        {
                            case (int)AddType.AddTypeMiddle:
                                // For middle, Points[n-1] and Points[n] are the neighbours of the
                                // new vertex; for example, n = 3 compares the point with Points[2]
                                // and Points[3].
                                if (!polyline.Points[vertexNumberParam.Value].Equals(point2dParam.Point) && !polyline.Points[vertexNumberParam.Value - 1].Equals(point2dParam.Point))
                                    return true;
                                else
                                {
                                    point2dParam.SetEmpty();
                                    return false;
                                }

                            case (int)AddType.AddTypeStart:
                                // For start, the point is compared with the first two vertices;
                                // for end, with the last two.
                                if (!polyline.Points[0].Equals(point2dParam.Point) && !polyline.Points[1].Equals(point2dParam.Point))
                                    return true;
                                else
                                {
                                    point2dParam.SetEmpty();
                                    return false;
                                }

                            case (int)AddType.AddTypeEnd:
                            default:
                                if (!polyline.Points[polyline.PointCount - 1].Equals(point2dParam.Point) && !polyline.Points[polyline.PointCount - 2].Equals(point2dParam.Point))
                                    return true;
                                else
                                {
                                    point2dParam.SetEmpty();
                                    return false;
                                }

                        }

                    }

                    
                    // 削除
                case EditType.EditTypeDelete:
                // Any edit type other than add is handled as delete.
                default:

                    // 図形スナップ処理対応
                    if (parameterID == 7)
                    {
                        // 負の場合はエラー
                        if (deleteVertexNumberParam.Value < 0)
                        {
                            // Delete numbers are zero-based vertex indexes, so 0 is accepted here,
                            // unlike the add vertex number.
                            e.CommandState = CommandState.Failed;
                            return false;
                        }
                    }

                    // A delete point must equal a vertex: of the chosen polyline if one is set,
                    // otherwise of any polyline in the current drawing.
                    if (parameterID == 6)
                    {
                        if(deleteLineShapeParam.IsEmpty)
                        {
                            // 図形スナップ処理開始
                            Document doc = ActiveDocument;
                            Drawing drawing = doc.CurrentDrawing;

                            // An empty drawing has no vertex to match, so the step fails straight
                            // away.
                            if(drawing.Shapes.Count == 0)
                            {
                                e.CommandState = CommandState.Failed;
                                return false;
                            }
                            
                            Shape checkShape = null;
                            Boolean checkFlag = false;
                            // Starting from null, GetNextShape walks the drawing's polylines one
                            // after another until it returns null; the walk runs to the end even
                            // after a match.
                            checkShape = drawing.Shapes.GetNextShape(checkShape, ShapeTypeFilters.Polyline);

                            while (checkShape != null)
                            {
                                if( checkShape.IsPointOnShape(deletePointParam.Point))
                                {
                                    // Lying on the polyline is not enough; the point has to equal
                                    // one of its vertices.
                                    for (int i = 0; i < ((PolylineShape)checkShape).PointCount; i++)
                                    {
                                        if (((PolylineShape)checkShape).Points[i].Equals(deletePointParam.Point))
                                        {
                                            checkFlag = true;
                                            break;
                                        }
                                    }

                                } // if IsPointOnShape

                                checkShape = drawing.Shapes.GetNextShape(checkShape, ShapeTypeFilters.Polyline);
                            }

                            if (checkFlag == false)
                            {
                                e.CommandState = CommandState.Failed;
                                return false;
                            }
                        }

                        // すでに図形指定済み
                        else
                        {
                            PolylineShape pln = (PolylineShape)deleteLineShapeParam.Shape.Shape;
                            Boolean checkFlag = false;

                            for (int i = 0; i < pln.PointCount; i++)
                            {
                                if (pln.Points[i].Equals(deletePointParam.Point))
                                {
                                    checkFlag = true;
                                    break;
                                }
                            }

                            if (checkFlag == false)
                            {
                                e.CommandState = CommandState.Failed;
                                return false;
                            }
                        }
                    }

                    if(parameterID == 5)
                    {
                        // A newly chosen polyline is checked here, before any vertex can be
                        // deleted.
                        PolylineShape pln = (PolylineShape)deleteLineShapeParam.Shape.Shape;

                        // 削除に耐えうる線かはここで判定
                        Point2d[] points = new Point2d[pln.PointCount];
                        // Distinct vertices are counted up to three, because fewer than three
                        // would leave fewer than two after a removal. For example,
                        // (0,0),(0,0),(5,0) counts 2 and fails, while (0,0),(5,0),(5,5) counts 3.
                        int uniqueCount = 0;
                        for(int i=0;i<pln.PointCount;i++)
                        {
                            int j=0;
                            for (;j < uniqueCount; j++)
                            {
                                // The vertex is searched for among the distinct points found so
                                // far; if j reaches uniqueCount, the vertex is new.
                                if (points[j].Equals(pln.Points[i])) break;
                            }

                            // はいってない
                            if (j == uniqueCount)
                            {
                                points[uniqueCount] = pln.Points[i];
                                uniqueCount += 1;
                            }

                            // 3点以上存在した場合、削除可能：範囲チエック
                            if (uniqueCount == 3) break;

                        }

                        // 重複した点を除いて2点以下は削除できない
                        if (uniqueCount < 3)
                        {
                            e.CommandState = CommandState.Failed;
                            return false;
                        }

                        // 削除点が入力済みならチェック
                        if(!deletePointParam.IsEmpty)
                        {
                            // A point entered before the shape was chosen must also be a vertex of
                            // this polyline.
                            Boolean checkFlag = false;
                            for (int i = 0; i < pln.PointCount; i++)
                            {
                                if (pln.Points[i].Equals(deletePointParam.Point))
                                {
                                    checkFlag = true;
                                    break;
                                }
                            }

                            if (checkFlag == false)
                            {
                                e.CommandState = CommandState.Failed;
                                return false;
                            }
                        } // 削除点入力済み

                    } // 削除線入力済み

                    // 図形未選択なら終了
                    if (deleteLineShapeParam.IsEmpty)
                        return false;
                    // 削除点・頂点番号ともに未入力なら終了
                    if( deletePointParam.IsEmpty && deleteVertexNumberParam.IsEmpty)
                        return false;

                    break;

            }

            // Reached only from the delete branch, since every path of the add branch returns
            // above; it means a shape and a point or number are all set.
            return true;
        }

        // 頂点編集
        private void editLine(Command command)
        {
            Document document = ActiveDocument;

            ListParameterItem editTypeParam = (ListParameterItem)command.GetParameterItemByID(0);    // 編集タイプ
            ShapeParameterItem lineShapeParam = (ShapeParameterItem)command.GetParameterItemByID(1);    // 線図形
            ListParameterItem addPosParam = (ListParameterItem)command.GetParameterItemByID(2);    // 追加位置
            IntegerParameterItem vertexNumberParam = (IntegerParameterItem)command.GetParameterItemByID(3); //頂点番号
            PointParameterItem point2dParam = (PointParameterItem)command.GetParameterItemByID(4);    // 点
            ShapeParameterItem deleteLineShapeParam = (ShapeParameterItem)command.GetParameterItemByID(5);    // 線図形(削除)
            PointParameterItem deletePointParam = (PointParameterItem)command.GetParameterItemByID(6);    // 点(削除)
            IntegerParameterItem deleteVertexNumberParam = (IntegerParameterItem)command.GetParameterItemByID(7); //頂点番号(削除)

            // 編集タイプによって分岐
            EditType editType = (EditType)editTypeParam.SelectedIndex;

            switch(editType)
            {
                // 追加
                case EditType.EditTypeAdd:
                    // checkParam has already confirmed that the shape and the point are set before
                    // this runs.
                    Shape addShape = lineShapeParam.Shape.Shape;

                    if (addShape is LineShape)
                    {
                        Drawing drawing = document.CurrentDrawing;

                        // A line is replaced rather than changed: its two ends and the new point
                        // form three points in the order the position asks for; for example, start
                        // gives the new point, then the start, then the end.
                        Point2d[] addpoints = new Point2d[3];
                        // 追加点を決定する
                        switch (addPosParam.SelectedIndex)
                        {
                            case (int)AddType.AddTypeStart:
                                addpoints[0] = point2dParam.Point;
                                addpoints[1] = ((LineShape)addShape).StartPoint;
                                addpoints[2] = ((LineShape)addShape).EndPoint;

                                break;

                            case (int)AddType.AddTypeMiddle:
                                addpoints[0] = ((LineShape)addShape).StartPoint;
                                addpoints[1] = point2dParam.Point;
                                addpoints[2] = ((LineShape)addShape).EndPoint;

                                break;

                            case (int)AddType.AddTypeEnd:
                            default:
                                addpoints[0] = ((LineShape)addShape).StartPoint;
                                addpoints[1] = ((LineShape)addShape).EndPoint;
                                addpoints[2] = point2dParam.Point;

                                break;

                        }

                        // 線の場合はline削除->polyline新規

                        ((LineShape)addShape).Delete();
                        // The line is deleted and a polyline built from the three points is added
                        // to the current drawing.
                        drawing.Shapes.AddPolyline(addpoints);

                    } // 線の場合

                    else
                    {
                        int insertIndex = 0;

                        // 追加位置を決定する
                        switch (addPosParam.SelectedIndex)
                        {
                            case (int)AddType.AddTypeStart:
                                insertIndex = 0;
                                break;

                            case (int)AddType.AddTypeMiddle:
                                // A vertex number at or past the last index is clamped to
                                // PointCount - 1, which inserts just before the last vertex; for
                                // example, 4 points with number 6 insert at index 3.
                                if (((PolylineShape)addShape).PointCount <= vertexNumberParam.Value)
                                {
                                    insertIndex = ((PolylineShape)addShape).PointCount - 1;
                                }
                                else
                                {
                                    insertIndex = vertexNumberParam.Value;
                                }

                                break;

                            case (int)AddType.AddTypeEnd:
                            default:
                                // Index PointCount inserts after the last vertex, which appends
                                // the point.
                                insertIndex = ((PolylineShape)addShape).PointCount;
                                break;

                        }

                        ((PolylineShape)addShape).InsertPoint(insertIndex, point2dParam.Point);

                    }
                    break; // 追加 

                case EditType.EditTypeDelete:
                default:
                    // 削除
                    PolylineShape dPLShape = (PolylineShape)deleteLineShapeParam.Shape.Shape;
                    int deleteIndex = 0;

                    // A given point takes priority over the vertex number; the first vertex equal
                    // to it is removed, and checkParam has already checked that such a vertex
                    // exists.
                    if (!deletePointParam.IsEmpty)
                    {
                        for (int i = 0; i < dPLShape.PointCount; i++)
                        {
                            if (dPLShape.Points[i].Equals(deletePointParam.Point))
                            {
                                deleteIndex = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A number past the end is clamped to the last vertex; for example, 5
                        // vertices with number 9 remove index 4.
                        if (dPLShape.PointCount <= deleteVertexNumberParam.Value)
                            deleteIndex = dPLShape.PointCount - 1;
                        else
                            deleteIndex = deleteVertexNumberParam.Value;

                    }

                    dPLShape.RemovePoint(deleteIndex);
                    break;


            }

        }


    }

}
