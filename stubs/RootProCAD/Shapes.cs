// RootPro CAD の代わり（スタンドイン）: 座標、図形、図面、ドキュメント
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RootPro.RootProCAD.Geometry;

namespace RootPro.RootProCAD.Geometry
{
    // 2次元座標（両座標が等しければ等しい）
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public override bool Equals(object obj)
        {
            return obj is Point2d && ((Point2d)obj).X == X && ((Point2d)obj).Y == Y;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    // 図形上の点
    public class PointOnShape
    {
        public PointOnShape(Point2d point)
        {
            Point = point;
        }

        public Point2d Point { get; }
    }
}

namespace RootPro.RootProCAD
{
    // 図形の種類
    [Flags]
    public enum ShapeTypeFilters
    {
        Line = 1,
        Polyline = 2
    }

    // 図形
    public abstract class Shape
    {
        // 線分上とみなす距離
        private const double Tolerance = 1e-6;

        internal ShapeCollection owner;

        internal abstract ShapeTypeFilters TypeFilter { get; }

        public abstract bool IsPointOnShape(Point2d point);

        public void Delete()
        {
            owner.Remove(this);
        }

        // 線分上の最近点
        internal static Point2d ClosestPoint(Point2d start, Point2d end, Point2d point)
        {
            double dx = end.X - start.X, dy = end.Y - start.Y;
            double length2 = dx * dx + dy * dy;
            double t = length2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / length2));
            return new Point2d(start.X + t * dx, start.Y + t * dy);
        }

        internal static double Distance(Point2d a, Point2d b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        internal static bool IsPointOnSegment(Point2d start, Point2d end, Point2d point)
        {
            return Distance(ClosestPoint(start, end, point), point) <= Tolerance;
        }
    }

    // 線
    public class LineShape : Shape
    {
        public LineShape(Point2d startPoint, Point2d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }

        internal override ShapeTypeFilters TypeFilter
        {
            get { return ShapeTypeFilters.Line; }
        }

        public override bool IsPointOnShape(Point2d point)
        {
            return IsPointOnSegment(StartPoint, EndPoint, point);
        }
    }

    // 連続線
    public class PolylineShape : Shape
    {
        private readonly List<Point2d> points;

        public PolylineShape(Point2d[] points)
        {
            this.points = new List<Point2d>(points);
        }

        public IReadOnlyList<Point2d> Points
        {
            get { return points; }
        }

        public int PointCount
        {
            get { return points.Count; }
        }

        internal override ShapeTypeFilters TypeFilter
        {
            get { return ShapeTypeFilters.Polyline; }
        }

        public override bool IsPointOnShape(Point2d point)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                if (IsPointOnSegment(points[i], points[i + 1], point)) return true;
            }
            return false;
        }

        public PointOnShape GetClosestPoint(Point2d point)
        {
            Point2d closest = points[0];
            for (int i = 0; i < points.Count - 1; i++)
            {
                Point2d candidate = ClosestPoint(points[i], points[i + 1], point);
                if (Distance(candidate, point) < Distance(closest, point)) closest = candidate;
            }
            return new PointOnShape(closest);
        }

        // index の頂点の前に挿入する（index が頂点数なら末尾）
        public void InsertPoint(int index, Point2d point)
        {
            points.Insert(index, point);
        }

        public void RemovePoint(int index)
        {
            points.RemoveAt(index);
        }
    }

    public static class ShapeFactory
    {
        public static LineShape CreateLine(Point2d startPoint, Point2d endPoint)
        {
            return new LineShape(startPoint, endPoint);
        }
    }

    // 図面の図形（作図順）
    public class ShapeCollection : Collection<Shape>
    {
        protected override void InsertItem(int index, Shape item)
        {
            item.owner = this;
            base.InsertItem(index, item);
        }

        // after の次の、filter に合う図形（after が null なら先頭から）
        public Shape GetNextShape(Shape after, ShapeTypeFilters filter)
        {
            for (int i = after == null ? 0 : IndexOf(after) + 1; i < Count; i++)
            {
                if ((this[i].TypeFilter & filter) != 0) return this[i];
            }
            return null;
        }

        public PolylineShape AddPolyline(Point2d[] points)
        {
            PolylineShape polyline = new PolylineShape(points);
            Add(polyline);
            return polyline;
        }
    }

    public class Drawing
    {
        public ShapeCollection Shapes { get; } = new ShapeCollection();
    }

    // 元に戻す単位（記録はしない）
    public class UndoManager
    {
        /// <summary>
        /// This stub's empty bodies group nothing, unlike RootPro CAD, where the edits made between
        /// BeginUndoUnit and EndUndoUnit become one undo step.
        /// </summary>
        public void BeginUndoUnit()
        {
        }

        public void EndUndoUnit()
        {
        }
    }

    public class Document
    {
        public UndoManager UndoManager { get; } = new UndoManager();
        public Drawing CurrentDrawing { get; } = new Drawing();
    }
}
