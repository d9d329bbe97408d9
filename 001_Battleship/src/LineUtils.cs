/*
 * Builds closed outlines and grid-line segments around groups of square cells addressed by integer
 * Coord values, with y growing downward. One family (CreateShipOutline, CreateCellGroupOutline)
 * collects each cell side that has no neighbour as a pair of points, chains those pairs end to
 * start with SortEdges, insets them by half the line width, and intersects neighbouring sides to
 * get corners for a looping LineRenderer or a point array. A second family turns cells into Edge
 * records, chains them into closed loops with _FindChain and _Continuation, and emits one corner
 * point plus an outward normal per change of direction into Outline objects measured in cell
 * units. Outline.Calculate and Outline.Offset later scale those points by cell size plus spacing.
 * CreateCellOutline instead emits start/end pairs for every grid line that borders an occupied
 * cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Battleship.Data;
using FENLEREN.Debugging;
using UnityEngine.UI.Extensions;

namespace Battleship {
    public static class LineUtils {
        /// <summary>
        /// Neighbour offsets indexed by side, in the same order as Direction, so EDGES[d] is the
        /// cell across side d.
        /// </summary>
        public static Coord[] EDGES = new Coord[] {
            new Coord(1, 0),  // Right    0
            new Coord(0, 1),  // Down     1
            new Coord(-1, 0), // Left     2
            new Coord(0, -1), // Up       3
        };

        /// <summary>
        /// Walking direction along each side so that the boundary is traced clockwise on screen.
        /// The right side runs down, the bottom runs left, the left side runs up and the top runs
        /// right. _Continuation and the point builders use it to find the next cell along a side.
        /// </summary>
        static Coord[] EDGE_DIRECTIONS = new Coord[] {
            new Coord(0, 1),  // Edge Right    0
            new Coord(-1, 0), // Edge Down     1
            new Coord(0, -1), // Edge Left     2
            new Coord(1, 0),  // Edge Up       3
        };

        /// <summary>
        /// Picks the cell with the smallest y and, among ties, the smallest x. The list must hold
        /// at least one cell, since coords[0] is read unguarded.
        /// </summary>
        private static Coord UpperLeftCell(List<Coord> coords) {
            Coord min = coords[0];

            for (int i = 1; i < coords.Count; i++) {
                if (coords[i].y < min.y) {
                    min = coords[i];
                }
                else if (coords[i].y == min.y && coords[i].x < min.x) {
                    min = coords[i];
                }
            }

            return min;
        }

        /// <summary>
        /// Linear membership test by Coord equality. On a hit the matching value is written to
        /// coord; on a miss coord is left untouched.
        /// </summary>
        private static bool GetCell(List<Coord> coords, Coord id, ref Coord coord) {
            for (int i = 0; i < coords.Count; i++) {
                if (coords[i] == id) {
                    coord = coords[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends one side of cell c as two points in clockwise order, plus its Direction, so
        /// edgeTypes[k] always describes points 2k and 2k+1. The side order is Up top-left to
        /// top-right, Right down the right side, Down right to left along the bottom, and Left back
        /// up.
        /// </summary>
        public static void AddEdge(Coord c, float cellSize, int d, List<Vector2> points, List<Direction> edgeTypes) {
            edgeTypes.Add((Direction)d);

            if (d == (int)Direction.Up) {
                points.Add(new Vector2(c.x * cellSize, c.y * cellSize));
                points.Add(new Vector2((c.x + 1) * cellSize, (c.y) * cellSize));
            }
            if (d == (int)Direction.Right) {
                points.Add(new Vector2((c.x + 1) * cellSize, (c.y) * cellSize));
                points.Add(new Vector2((c.x + 1) * cellSize, (c.y + 1) * cellSize));
            }
            if (d == (int)Direction.Down) {
                points.Add(new Vector2((c.x + 1) * cellSize, (c.y + 1) * cellSize));
                points.Add(new Vector2((c.x) * cellSize, (c.y + 1) * cellSize));
            }
            if (d == (int)Direction.Left) {
                points.Add(new Vector2((c.x) * cellSize, (c.y + 1) * cellSize));
                points.Add(new Vector2((c.x) * cellSize, (c.y) * cellSize));
            }
        }

        /// <summary>
        /// Tolerance of 0.1 on each axis, which is enough for grid-aligned points that differ only
        /// by float rounding.
        /// </summary>
        public static bool IsSamePoint(Vector2 a, Vector2 b) {
            return (Mathf.Abs(a.x - b.x) < 0.1f && Mathf.Abs(a.y - b.y) < 0.1f);
        }

        /// <summary>
        /// Reorders the point pairs in place into a chain where each edge starts where the previous
        /// one ended. Directions are swapped in step so the pairs and edgeTypes stay aligned. The
        /// first edge is the anchor.
        /// </summary>
        public static void SortEdges(List<Vector2> edges, List<Direction> edgeTypes) {
            // The last pair is never searched for. After every earlier slot is filled it is the
            // only one left, so it lands last by elimination.
            for (int i = 2; i < edges.Count - 2; i += 2) {
                for (int j = i; j < edges.Count; j += 2) {
                    // The first matching pair wins. Where two cells touch only at a corner, more
                    // than one pair can start at the same point.
                    if (IsSamePoint(edges[i - 1], edges[j])) {
                        // Swap(i, j)
                        Vector2 temp = edges[i];
                        edges[i] = edges[j];
                        edges[j] = temp;

                        temp = edges[i + 1];
                        edges[i + 1] = edges[j + 1];
                        edges[j + 1] = temp;

                        Direction dtemp = edgeTypes[i / 2];
                        edgeTypes[i / 2] = edgeTypes[j / 2];
                        edgeTypes[j / 2] = dtemp;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns chained pairs into one vertex per edge: the end of the first edge, then the end of
        /// whichever remaining edge starts at the last vertex. The input list is emptied as pairs
        /// are consumed.
        /// </summary>
        public static List<Vector2> CombineEdges(List<Vector2> edges) {
            List<Vector2> newEdges = new List<Vector2>();
            newEdges.Add(edges[1]);

            edges.RemoveAt(0);
            edges.RemoveAt(0);

            int index;
            while (edges.Count > 0) {
                index = 0;

                for (int i = 0; i < edges.Count; i += 2) {
                    // No break, so the last match in the list wins. If nothing matches, index
                    // stays 0 and the first remaining pair is taken.
                    if (IsSamePoint(newEdges[newEdges.Count - 1], edges[i])) {
                        index = i;
                    }
                }

                newEdges.Add(edges[index + 1]);

                edges.RemoveAt(index);
                edges.RemoveAt(index);
            }

            return newEdges;
        }

        /// <summary>
        /// Moves each edge toward the inside of the cell group by the offset, according to which
        /// side it is. Right and Down edges move toward smaller coordinates; Left and Up edges move
        /// toward larger ones. Up and Left read offset.x; every caller in this file passes equal
        /// components.
        /// </summary>
        public static void OffsetEdges(List<Vector2> edges, List<Direction> edgeTypes, Vector2 offset) {
            for (int i = 0; i < edges.Count; i++) {
                switch (edgeTypes[i / 2]) {
                    case Direction.Down:    // Down
                        edges[i] = edges[i] + new Vector2(0, -offset.y);
                        break;
                    case Direction.Right:   // Right
                        edges[i] = edges[i] + new Vector2(-offset.x, 0);
                        break;
                    case Direction.Up:      // Up
                        edges[i] = edges[i] + new Vector2(0, offset.x);
                        break;
                    case Direction.Left:    // Left
                        edges[i] = edges[i] + new Vector2(offset.x, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Intersects the infinite lines through p1-p2 and p3-p4 with Cramer's rule and returns p1
        /// + t*(p2 - p1). For example, p1=(0,0), p2=(1,0), p3=(2,-1), p4=(2,1) gives s=4 and
        /// determinant=2, so t=2 and the result is (2,0).
        /// </summary>
        public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection) {
            float a1, b1, c1;
            float a2, b2, c2;

            float determinant;

            a1 = p2.x - p1.x;
            b1 = p3.x - p4.x;
            c1 = p1.x - p3.x;

            a2 = p2.y - p1.y;
            b2 = p3.y - p4.y;
            c2 = p1.y - p3.y;

            float s = (b2 * c1) - (b1 * c2);
            determinant = (a2 * b1) - (a1 * b2);

            // Exact zero test, so only truly parallel or collinear lines are rejected;
            // intersection is then left unchanged.
            if (determinant == 0)
            {
                // The lines are parallel
                return false;
            }

            intersection.x = (p1.x + (s * a1) / determinant);
            intersection.y = (p1.y + (s * a2) / determinant);

            return true;
        }

        /// <summary>
        /// Produces one corner per edge of a chained, inset outline. Straight continuations keep
        /// the shared end point. Turns use the intersection of the two inset edge lines, because
        /// insetting leaves neighbouring edges no longer meeting at their old end points.
        /// </summary>
        public static List<Vector2> CombineEdgesReintersect(List<Vector2> edges, List<Direction> edgeTypes) {
            List<Vector2> newEdges = new List<Vector2>();
            Direction currentDir = edgeTypes[0];
            Direction nextDir;
            Vector2 intersection = new Vector2();

            int count = edges.Count;

            for (int i = 0; i < edges.Count; i += 2) {
                currentDir = edgeTypes[i / 2];
                // Wraps so the last edge is paired with the first, closing the loop.
                nextDir = edgeTypes[((i + 2) % count) / 2];

                // Consecutive sides with the same direction are collinear after the inset, so
                // their shared end point is kept as is.
                if (currentDir == nextDir) {
                    newEdges.Add(edges[i + 1]);
                }
                else if (LineIntersection(edges[i], edges[i + 1], edges[(i + 2) % count], edges[(i + 3) % count], ref intersection)) {
                    newEdges.Add(intersection);
                }
            }

            return newEdges;
        }

        /// <summary>
        /// Gathers the ship's compartments, either as their grid coordinates or by their id, and
        /// draws their combined outline on the object's LineRenderer. The gridCoord flag also
        /// selects the y flip used by the renderer overload.
        /// </summary>
        public static void CreateShipOutline(GameObject gameObject, Ship ship, int gridSize, float lineWidth, Material material, Color colour, float cellSize = 1.0f, float cellSpacing = 0.05f, bool gridCoord = false) {
            List<Coord> coords = new List<Coord>();

            for (int i = 0; i < ship.compartmentList.Length; i++) {
                if (gridCoord) {
                    coords.Add(ship.compartmentList[i].GetGridCoord());
                }
                else {
                    coords.Add(ship.compartmentList[i].id);
                }
            }

            CreateCellGroupOutline(gameObject, coords, gridSize, lineWidth, material, colour, cellSize, cellSpacing, gridCoord);
        }

        /// <summary>
        /// Outlines a ship descriptor's compartments by id on the object's LineRenderer, using the
        /// default negated-y placement.
        /// </summary>
        public static void CreateShipOutline(GameObject gameObject, Data.Descriptor.ShipDesc ship, int gridSize, float lineWidth, Material material, Color colour, float cellSize = 1.0f, float cellSpacing = 0.05f) {
            List<Coord> coords = new List<Coord>();

            for (int i = 0; i < ship.compartments.Length; i++) {
                coords.Add(ship.compartments[i].id);
            }

            CreateCellGroupOutline(gameObject, coords, gridSize, lineWidth, material, colour, cellSize, cellSpacing);
        }

        /// <summary>
        /// Same outline for a ship descriptor, but returns the corner points instead of configuring
        /// a renderer.
        /// </summary>
        public static Vector2[] CreateShipOutline(Data.Descriptor.ShipDesc ship, int gridSize, float lineWidth, Material material, Color colour, float cellSize = 1.0f, float cellSpacing = 0.05f) {
            List<Coord> coords = new List<Coord>();

            for (int i = 0; i < ship.compartments.Length; i++) {
                coords.Add(ship.compartments[i].id);
            }

            return CreateCellGroupOutline(coords, gridSize, lineWidth, material, colour, cellSize, cellSpacing);
        }

        /// <summary>
        /// Finds every cell side with no occupied neighbour, chains them, insets by half the line
        /// width and intersects corners. For a single cell (0,0) with cellSize 1 and lineWidth 0.1,
        /// the sides become x=0.95, y=0.95, x=0.05 and y=0.05. That gives corners (0.95,0.95),
        /// (0.05,0.95), (0.05,0.05), (0.95,0.05), which are then flipped to negative y.
        /// </summary>
        public static Vector2[] CreateCellGroupOutline(List<Coord> cells, int gridSize, float lineWidth, Material material, Color colour, float cellSize = 1.0f, float cellSpacing = 0.05f, bool gridCoord = false) {
            List<Vector2> edges = new List<Vector2>();
            List<Direction> edgeType = new List<Direction>();

            Coord upperLeft = UpperLeftCell(cells);
            Coord id = upperLeft;

            for (int i = 0; i < cells.Count; i++) {
                id = cells[i];

                for (int j = 0; j < 4; j++) {
                    // upperLeft only serves here as the ref output slot of the lookup; only the
                    // found or not-found result matters.
                    if (!GetCell(cells, id + EDGES[j], ref upperLeft)) {
                        AddEdge(id, cellSize, j, edges, edgeType);
                    }
                }
            }

            // CombineEdgesReintersect pairs each edge with the next in list order, so the chaining
            // must happen before it.
            SortEdges(edges, edgeType);
            OffsetEdges(edges, edgeType, new Vector2(lineWidth / 2f, lineWidth / 2f));

            edges = CombineEdgesReintersect(edges, edgeType);

            Vector2[] points = new Vector2[edges.Count];

            for (int i = 0; i < edges.Count; i++) {
                // Converts from y-down cell space to y-up space. The plain form negates y; the
                // grid form measures from the top of a gridSize-row board of size cellSize plus
                // cellSpacing.
                points[i] = new Vector2(edges[i].x, gridCoord ? (cellSize + cellSpacing) * gridSize - edges[i].y : -edges[i].y);
            }

            return points;
        }

        /// <summary>
        /// Same edge pipeline as the array version, but writes the result into a LineRenderer on
        /// the given object, adding one if absent. The inset also includes half the cell spacing,
        /// and the gridCoord flip uses cellSize alone.
        /// </summary>
        public static void CreateCellGroupOutline(GameObject gameObject, List<Coord> cells, int gridSize, float lineWidth, Material material, Color colour, float cellSize = 1.0f, float cellSpacing = 0.05f, bool gridCoord = false) {
            LineRenderer line = gameObject.GetComponent<LineRenderer>();

            if (line == null) {
                line = gameObject.AddComponent<LineRenderer>();
            }

            List<Vector2> edges = new List<Vector2>();
            List<Direction> edgeType = new List<Direction>();

            Coord upperLeft = UpperLeftCell(cells);
            Coord id = upperLeft;

            for (int i = 0; i < cells.Count; i++) {
                id = cells[i];

                for (int j = 0; j < 4; j++) {
                    if (!GetCell(cells, id + EDGES[j], ref upperLeft)) {
                        AddEdge(id, cellSize, j, edges, edgeType);
                    }
                }
            }

            SortEdges(edges, edgeType);
            OffsetEdges(edges, edgeType, new Vector2(cellSpacing / 2f + lineWidth / 2f, cellSpacing / 2f + lineWidth / 2f));

            edges = CombineEdgesReintersect(edges, edgeType);

            Vector3[] points = new Vector3[edges.Count];

            for (int i = 0; i < edges.Count; i++) {
                points[i] = new Vector3(edges[i].x, gridCoord ? cellSize * gridSize - edges[i].y : -edges[i].y);
            }

            line.positionCount = points.Length;
            line.SetPositions(points);
            line.receiveShadows = false;
            // Looping closes the shape from the last corner back to the first, so the point list
            // does not repeat its start.
            line.loop = true;
            line.widthMultiplier = lineWidth;
            // Points are in the object's local space, so moving the object moves the outline.
            line.useWorldSpace = false;
            line.alignment = LineAlignment.TransformZ;
            line.material = material;
            line.startColor = colour;
            line.endColor = colour;
        }

        /// <summary>
        /// Collects a cell's sides whose neighbour in the game grid indexer comes back null. Each
        /// side is recorded as an Edge whose direction is the EDGES index.
        /// </summary>
        private static void _GetEdges(Grid grid, Coord cell, List<Edge> edges) {
            for (int i = 0; i < 4; i++) {
                Coord neighbour = cell + EDGES[i];

                if (grid[neighbour] == null) {
                    Edge edge = new Edge(cell, i);
                    edges.Add(edge);
                }
            }
        }

        /// <summary>
        /// Same as above for an Outline.Grid, whose indexer returns false both for empty cells and
        /// for anything outside its bounds.
        /// </summary>
        private static void _GetEdges(Outline.Grid grid, Coord cell, List<Edge> edges) {
            for (int i = 0; i < 4; i++) {
                Coord neighbour = cell + EDGES[i];

                if (!grid[neighbour]) {
                    Edge edge = new Edge(cell, i);
                    edges.Add(edge);
                }
            }
        }

        /// <summary>
        /// Values match the indices of EDGES and EDGE_DIRECTIONS, so the code casts freely between
        /// Direction and int.
        /// </summary>
        public enum Direction {
            Right,
            Down,
            Left,
            Up,
            /// <summary>
            /// Count of real directions, 4.
            /// </summary>
            NUM
        }

        /// <summary>
        /// One boundary side: the cell it belongs to and the side index 0 to 3.
        /// </summary>
        public struct Edge {
            public Coord coord;
            public int direction;

            public Edge(Coord coord, int direction) {
                this.coord = coord;
                this.direction = direction;
            }

            public override int GetHashCode() {
                // Direction fits in the low bits left free by shifting the coordinate hash left by
                // 4.
                return (coord.GetHashCode() << 4) | (direction);
            }

            public override bool Equals(object obj) {
                if (obj == null || GetType() != obj.GetType()) {
                    return false;
                }

                var edge = (Edge)obj;
                // Equality is decided by comparing the combined hash codes, not the fields
                // themselves.
                return (GetHashCode() == edge.GetHashCode());
            }

            public static bool operator ==(Edge a, Edge b) {
                return (a.Equals(b));
            }

            public static bool operator !=(Edge a, Edge b) {
                return (!a.Equals(b));
            }

            public override string ToString() {
                return String.Format("[{0},{1} {2}]", coord.x, coord.y, ((Direction)direction).ToString());
            }
        }

        /// <summary>
        /// Returns 1 when b directly follows a on a clockwise walk around the boundary, else 0.
        /// Only cells that are equal or adjacent, including diagonally, can qualify.
        /// </summary>
        private static int _Continuation(Edge a, Edge b) {
            Coord dir = a.coord - b.coord;

            if (Math.Abs(dir.x) > 1 || Math.Abs(dir.y) > 1) {
                return 0;
            }

            // Straight run: b must be the next cell along a's walking direction, for example a
            // Right side at (0,0) followed by a Right side at (0,1).
            if (a.direction == b.direction) {
                if (a.coord + EDGE_DIRECTIONS[a.direction] == b.coord) {
                    return 1;
                }

                return 0;
            }
            else {
                // Convex turn on the same cell: the side index goes up by one, as in Right then
                // Down.
                if (a.coord == b.coord) {
                    if ((a.direction + 1) % 4 == b.direction) {
                        return 1;
                    }

                    return 0;
                }
                else {
                    // Concave turn: the side index goes down by one and both edges point at the
                    // same corner cell. In an L of (0,0), (0,1) and (1,1), the Right side of (0,0)
                    // walks to (0,1), and the Up side of (1,1) minus its walk (1,0) is also (0,1),
                    // so the two connect.
                    int d = a.direction - 1;

                    if (d < 0)
                        d += 4;

                    if (d == b.direction) {
                        Coord aND = a.coord + EDGE_DIRECTIONS[a.direction];
                        Coord bND = b.coord - EDGE_DIRECTIONS[b.direction];

                        if (aND == bND) {
                            return 1;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Reorders edges in place from start so that each edge continues the one before, until
        /// some edge leads back into the start edge. Returns the index just past the closed chain,
        /// or -1 after logging when the walk can neither continue nor close.
        /// </summary>
        private static int _FindChain(List<Edge> edges, int start) {
            Edge startEdge = edges[start];
            bool closed = false;
            bool progress = true;
            int offset = start;

            while (!closed && progress) {
                progress = false;

                // Only edges after the current tail are candidates, and the first one found is
                // swapped into the next slot.
                for (int i = offset + 1; i < edges.Count; i++) {
                    if (_Continuation(edges[offset], edges[i]) == 1) {
                        if (offset + 1 != i) {
                            Edge t = edges[offset + 1];
                            edges[offset + 1] = edges[i];
                            edges[i] = t;
                        }

                        progress = true;
                        break;
                    }
                }

                // With no continuation left, looks for an edge that closes the loop back to the
                // start edge and moves it into the tail slot.
                if (!progress) {
                    for (int i = offset; i < edges.Count; i++) {
                        if (_Continuation(edges[i], startEdge) == 1) {
                            if (offset != i) {
                                Edge t = edges[offset];
                                edges[offset] = edges[i];
                                edges[i] = t;
                            }

                            closed = true;
                            break;
                        }
                    }
                }

                // Also runs after closing, so the returned offset is one past the last edge of the
                // chain.
                offset++;
            }

            if (!closed) {
                M.LogError("LineUtils", "unable to find chain");
                return -1;
            }

            return offset;
        }

        /// <summary>
        /// Adds the corner between two consecutive edges of different direction, together with an
        /// unnormalised normal. The normal is the sum of both sides' outward normals in y-up space,
        /// such as (1,-1) for a Right-then-Down corner.
        /// </summary>
        private static void _EdgePoint(Edge from, Edge to, Vector2 topLeft, float cellSize, float cellSpacing, LineUtils.Outline outline) {
            bool convex = (from.direction + 1) % 4 == to.direction;

            Vector2 n = new Vector2(EDGES[from.direction].x, -EDGES[from.direction].y);
            Vector2 nn = new Vector2(EDGES[to.direction].x, -EDGES[to.direction].y);
            Vector2 normal = n + nn;

            float full = cellSize + cellSpacing;
            // final point is to.coord - direction otherwise
            Vector2 ln = new Vector2(to.coord.x, -to.coord.y);
            if (!convex) {
                Coord v = to.coord - EDGE_DIRECTIONS[to.direction];
                ln = new Vector2(v.x, -v.y);
            }

            Vector2 point = topLeft + (ln * full);
            // Moves from the cell's scaled position half a cell along the diagonal normal. With
            // cell (2,3), full 1.05 and cellSize 1 on a convex Right-then-Down corner, this gives
            // topLeft + (2.1,-3.15) + (0.5,-0.5).
            point += normal * cellSize / 2.0f;

            outline.points.Add(point);
            outline.normals.Add(normal);
        }

        /// <summary>
        /// Unit-scale version of _EdgePoint: full is 1, there is no topLeft, and offset shifts
        /// local grid coordinates back to the caller's coordinates. It also accepts two edges with
        /// the same direction.
        /// </summary>
        private static void _NormalisedEdgePoint(Edge from, Edge to, LineUtils.Outline outline, Coord offset) {
            // Same-direction pair: emits the point where the two sides meet, with the side's unit
            // normal. For two Right sides ending at cell (0,1), this gives (0,-1) - (0,-0.5) +
            // (0.5,0) = (0.5,-0.5).
            if (from.direction == to.direction) {
                Vector2 fn = new Vector2(EDGES[from.direction].x, -EDGES[from.direction].y);

                Coord tc = to.coord + offset;
                Vector2 tcn = new Vector2(tc.x, -tc.y);

                float full = 1;

                Vector2 point = (tcn - (new Vector2(EDGE_DIRECTIONS[from.direction].x / 2.0f, -EDGE_DIRECTIONS[from.direction].y / 2.0f))) * full;

                point += fn * full / 2.0f;

                outline.points.Add(point);
                outline.normals.Add(fn);
            }
            else {
                bool convex = (from.direction + 1) % 4 == to.direction;

                Vector2 n = new Vector2(EDGES[from.direction].x, -EDGES[from.direction].y);
                Vector2 nn = new Vector2(EDGES[to.direction].x, -EDGES[to.direction].y);
                Vector2 normal = n + nn;

                float full = 1;

                // final point is to.coord - direction otherwise
                Coord t = to.coord + offset;
                Vector2 ln = new Vector2(t.x, -t.y);
                if (!convex) {
                    Coord v = t - EDGE_DIRECTIONS[to.direction];
                    ln = new Vector2(v.x, -v.y);
                }

                Vector2 point = ln * full;
                point += normal * full / 2.0f;

                outline.points.Add(point);
                outline.normals.Add(normal);
            }
        }

        /// <summary>
        /// Traces every closed boundary of the grid's cells and returns one Outline per loop, with
        /// points already placed using topLeft, cellSize and cellSpacing. Returns null if a chain
        /// has only one direction.
        /// </summary>
        public static Outline[] CreateGridOutline(Grid grid, Vector2 topLeft, float cellSize, float cellSpacing) {
            Coord start = grid.cellList[0].id;
            List<Edge> edges = new List<Edge>();

            for (int i = 0; i < grid.cellList.Length; i++) {
                _GetEdges(grid, grid.cellList[i].id, edges);
            }

            int offset = 0;
            int retries = 0;
            bool progress = true;

            List<int> outlineEnds = new List<int>();

            // Chains are cut from the edge list one after another. outlineEnds holds each chain's
            // exclusive end, so chain k spans from the previous end up to outlineEnds[k]. A failed
            // chain stops the search but keeps the loops already found.
            while (offset < edges.Count && progress) {
                offset = _FindChain(edges, offset);

                if (offset < 0) {
                    progress = false;
                    continue;
                }

                outlineEnds.Add(offset);

                retries = offset;
            }

            List<Outline> outlines = new List<Outline>();
            int prev = 0;
            for (int i = 0; i < outlineEnds.Count; i++) {
                Outline outline = new Outline();
                int chainEnd = outlineEnds[i];
                int chainLen = chainEnd - prev;

                int startOffset = 0;
                int startDir = edges[prev].direction;

                // Skips the run of edges that share the chain's first direction, so the first
                // emitted corner is a real turn.
                while (edges[prev + startOffset].direction == startDir) {
                    startOffset++;
                }

                if (prev + startOffset >= chainEnd) {
                    Debug.LogError("Chain offset out of bounds");
                    return null;
                }

                // Emits the corner in front of the first edge whose direction differs from the one
                // before it.
                _EdgePoint(edges[prev + startOffset - 1], edges[prev + startOffset], topLeft, cellSize, cellSpacing, outline);

                startDir = edges[prev + startOffset].direction;

                // For a single cell the chain is Right, Down, Left, Up and startOffset is 1. The
                // loop then emits five corners, and the fifth repeats the first.
                for (int j = 0; j < chainLen + 1; j++) { // The plus one helps us loop around in the case where we start at an odd edge
                    int ind = (startOffset + j) % chainLen;

                    // Skips the rest of a straight run. j advances too, so (startOffset + j) stays
                    // in step with ind.
                    while (edges[prev + ind].direction == startDir) {
                        ind = (ind + 1) % chainLen;
                        j++;
                    }

                    // Index of the edge just before ind, wrapping to the end of the chain.
                    retries = ind - 1;

                    if (retries < 0) {
                        retries += chainLen;
                    }

                    _EdgePoint(edges[prev + retries], edges[prev + ind], topLeft, cellSize, cellSpacing, outline);
                    startDir = edges[prev + ind].direction;
                }

                prev = chainEnd;

                outlines.Add(outline);
            }

            return outlines.ToArray();
        }

        /// <summary>
        /// Same loop tracing as CreateGridOutline, but the points are in unit cell space with y
        /// negated. They can be scaled later through Outline.Calculate or Outline.Offset.
        /// </summary>
        public static Outline[] CreateNormalisedGridOutline(Grid grid) {
            Coord start = grid.cellList[0].id;
            List<Edge> edges = new List<Edge>();

            for (int i = 0; i < grid.cellList.Length; i++) {
                _GetEdges(grid, grid.cellList[i].id, edges);
            }

            int offset = 0;
            int retries = 0;
            bool progress = true;

            List<int> outlineEnds = new List<int>();

            while (offset < edges.Count && progress) {
                offset = _FindChain(edges, offset);

                if (offset < 0) {
                    progress = false;
                    continue;
                }

                outlineEnds.Add(offset);

                retries = offset;
            }

            List<Outline> outlines = new List<Outline>();
            int prev = 0;
            for (int i = 0; i < outlineEnds.Count; i++) {
                Outline outline = new Outline();
                int chainEnd = outlineEnds[i];
                int chainLen = chainEnd - prev;

                int startOffset = 0;
                int startDir = edges[prev].direction;

                while (edges[prev + startOffset].direction == startDir) {
                    startOffset++;
                }

                if (prev + startOffset >= chainEnd) {
                    Debug.LogError("Chain offset out of bounds");
                    return null;
                }

                _NormalisedEdgePoint(edges[prev + startOffset - 1], edges[prev + startOffset], outline, new Coord(0, 0));

                startDir = edges[prev + startOffset].direction;

                for (int j = 0; j < chainLen + 1; j++) { // The plus one helps us loop around in the case where we start at an odd edge
                    int ind = (startOffset + j) % chainLen;

                    while (edges[prev + ind].direction == startDir) {
                        ind = (ind + 1) % chainLen;
                        j++;
                    }

                    retries = ind - 1;

                    if (retries < 0) {
                        retries += chainLen;
                    }

                    _NormalisedEdgePoint(edges[prev + retries], edges[prev + ind], outline, new Coord(0, 0));
                    startDir = edges[prev + ind].direction;
                }

                prev = chainEnd;

                outlines.Add(outline);
            }

            return outlines.ToArray();
        }

        /// <summary>
        /// Component-wise minimum and maximum. With an empty array they stay at the int extremes.
        /// </summary>
        private static void _FindBounds(Coord[] coordinates, out Coord min, out Coord max) {
            min = new Coord(Int32.MaxValue, Int32.MaxValue);
            max = new Coord(Int32.MinValue, Int32.MinValue);

            Coord coord;

            for (int i = 0; i < coordinates.Length; i++) {
                coord = coordinates[i];

                min.x = Math.Min(coord.x, min.x);
                min.y = Math.Min(coord.y, min.y);

                max.x = Math.Max(coord.x, max.x);
                max.y = Math.Max(coord.y, max.y);
            }
        }

        /// <summary>
        /// Outlines an arbitrary set of coordinates by first packing them into an Outline.Grid
        /// whose origin is their minimum. Edges are traced in that local space, and points are
        /// shifted back by grid.offset, so the result is in the caller's cell units.
        /// </summary>
        public static Outline[] CreateNormalisedOutline(Coord[] coordinates) {
            Outline.Grid grid = new Outline.Grid(coordinates);
            Coord start = grid.topLeft;
            List<Edge> edges = new List<Edge>();

            for (int i = 0; i < coordinates.Length; i++) {
                // Subtracting the offset makes every index non-negative, which the grid's indexer
                // requires to report a cell as present.
                _GetEdges(grid, coordinates[i] - grid.offset, edges);
            }

            Coord offset = grid.offset;
            int chainOffset = 0;
            int retries = 0;
            bool progress = true;

            List<int> outlineEnds = new List<int>();

            while (chainOffset < edges.Count && progress) {
                chainOffset = _FindChain(edges, chainOffset);

                if (chainOffset < 0) {
                    progress = false;
                    continue;
                }

                outlineEnds.Add(chainOffset);

                retries = chainOffset;
            }

            List<Outline> outlines = new List<Outline>();
            int prev = 0;
            for (int i = 0; i < outlineEnds.Count; i++) {
                Outline outline = new Outline();
                int chainEnd = outlineEnds[i];
                int chainLen = chainEnd - prev;

                int startOffset = 0;
                int startDir = edges[prev].direction;

                while (edges[prev + startOffset].direction == startDir) {
                    startOffset++;
                }

                if (prev + startOffset >= chainEnd) {
                    M.LogError("LineUtils", "Chain offset out of bounds");
                    return null;
                }

                _NormalisedEdgePoint(edges[prev + startOffset - 1], edges[prev + startOffset], outline, offset);

                startDir = edges[prev + startOffset].direction;

                for (int j = 0; j < chainLen + 1; j++) { // The plus one helps us loop around in the case where we start at an odd edge
                    int ind = (startOffset + j) % chainLen;

                    while (edges[prev + ind].direction == startDir) {
                        ind = (ind + 1) % chainLen;
                        j++;
                    }

                    retries = ind - 1;

                    if (retries < 0) {
                        retries += chainLen;
                    }

                    _NormalisedEdgePoint(edges[prev + retries], edges[prev + ind], outline, offset);
                    startDir = edges[prev + ind].direction;
                }

                prev = chainEnd;

                outlines.Add(outline);
            }

            return outlines.ToArray();
        }

        /// <summary> Same shape as CreateNormalisedOutline but each resulting line is treated seperatly without conneting corners </summary>
        public static Outline[] CreateNormalisedOutlineSegmented(Coord[] coordinates) {
            // Each chain of length n yields n+1 points: one for every consecutive edge pair,
            // including pairs on a straight run, with the last point repeating the first.
            Outline.Grid grid = new Outline.Grid(coordinates);
            Coord start = grid.topLeft;
            List<Edge> edges = new List<Edge>();

            for (int i = 0; i < coordinates.Length; i++) {
                _GetEdges(grid, coordinates[i] - grid.offset, edges);
            }

            Coord offset = grid.offset;
            int chainOffset = 0;
            int retries = 0;
            bool progress = true;

            List<int> outlineEnds = new List<int>();

            while (chainOffset < edges.Count && progress) {
                chainOffset = _FindChain(edges, chainOffset);

                if (chainOffset < 0) {
                    progress = false;
                    continue;
                }

                outlineEnds.Add(chainOffset);

                retries = chainOffset;
            }

            List<Outline> outlines = new List<Outline>();
            int prev = 0;
            for (int i = 0; i < outlineEnds.Count; i++) {
                Outline outline = new Outline();
                int chainEnd = outlineEnds[i];
                int chainLen = chainEnd - prev;

                for (int j = 0; j < chainLen + 1; j++) { // The plus one helps us loop around in the case where we start at an odd edge
                    // No run skipping here, unlike CreateNormalisedOutline, so each cell boundary
                    // along a side gets its own point.
                    int ind = (j) % chainLen;

                    retries = ind - 1;

                    if (retries < 0) {
                        retries += chainLen;
                    }

                    _NormalisedEdgePoint(edges[prev + retries], edges[prev + ind], outline, offset);
                }

                prev = chainEnd;

                outlines.Add(outline);
            }

            return outlines.ToArray();
        }

        /// <summary>
        /// Returns start/end point pairs for every horizontal and vertical grid line that touches
        /// an occupied cell. A single cell at (0,0) yields four segments, eight points. Positions
        /// use offset as the centre of cell (0,0) and step by cellSize plus cellSpacing.
        /// </summary>
        public static Vector2[] CreateCellOutline(Coord[] coordinates, Vector2 offset, float cellSize, float cellSpacing) {
            Outline.Grid grid = new Outline.Grid(coordinates);
            Coord start = grid.topLeft;

            Coord off = grid.offset;
            Battleship.Data.Bounds bounds = grid.bounds;


            List<Vector2> lines = new List<Vector2>();

            // Shifts from a cell's centre to its top-left corner: half a full step left and half
            // up.
            Vector2 init = new Vector2(-cellSize / 2 - cellSpacing / 2, cellSize / 2 + cellSpacing / 2);
            init = offset + init;

            // i is the row above each horizontal line, from -1 to h-1. A line is drawn wherever
            // the row above or the row below is occupied.
            for (int i = -1; i < bounds.h; i++) {
                bool open = false;

                // Runs one column past the width. The out-of-range lookup there reads false, which
                // closes any segment still open at the right edge.
                for (int j = 0; j < bounds.w + 1; j++) {
                    if (grid[i, j] || grid[i + 1, j]) {
                        if (!open) {
                            open = true;
                            Vector2 startPoint = init + new Vector2((j + off.x) * (cellSize + cellSpacing), -((i + 1) + off.y) * (cellSize + cellSpacing));
                            lines.Add(startPoint);
                        }
                    }
                    else if (open) {
                        Vector2 endPoint = init + new Vector2((j + off.x) * (cellSize + cellSpacing), -((i + 1) + off.y) * (cellSize + cellSpacing));
                        lines.Add(endPoint);
                        open = false;
                    }
                }
            }

            // Vertical lines: i is the column to the left, and j walks down the rows, one past the
            // height for the same closing reason.
            for (int i = -1; i < grid.bounds.w; i++) {
                bool open = false;
                for (int j = 0; j < grid.bounds.h + 1; j++) {
                    if (grid[j, i] || grid[j, i + 1]) {
                        if (!open) {
                            open = true;
                            Vector2 startPoint = init + new Vector2(((i + 1) + off.x) * (cellSize + cellSpacing), -(j + off.y) * (cellSize + cellSpacing));
                            lines.Add(startPoint);
                        }
                    }
                    else if (open) {
                        Vector2 endPoint = init + new Vector2(((i + 1) + off.x) * (cellSize + cellSpacing), -(j + off.y) * (cellSize + cellSpacing));
                        lines.Add(endPoint);
                        open = false;
                    }
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Outline points in cell units, y up, with a parallel list of normals. Each normal is a
        /// sum of unit side normals, so offsetting along it moves both adjacent sides by exactly
        /// the offset.
        /// </summary>
        public class Outline {
            public List<Vector2> points = new List<Vector2>();
            public List<Vector2> normals = new List<Vector2>();

            /// <summary>
            /// Dense occupancy map of a coordinate set, stored row by row (y first) relative to the
            /// set's minimum coordinate.
            /// </summary>
            public class Grid {
                private Coord[,] m_Grid;
                private Coord m_Offset;

                /// <summary>
                /// Built from the column count, then the row count.
                /// </summary>
                public Data.Bounds bounds { get { return new Data.Bounds(m_Grid.GetLength(1), m_Grid.GetLength(0)); } }

                /// <summary>
                /// Anything outside the array counts as empty, which lets edge detection treat the
                /// border as open.
                /// </summary>
                public bool this[Coord c] {
                    get {
                        if (c.x < 0 || c.y < 0)
                            return false;
                        if (c.y >= m_Grid.GetLength(0) || c.x >= m_Grid.GetLength(1))
                            return false;

                        return m_Grid[c.y, c.x] != Coord.UNINITIALISED;
                    }
                }

                public bool this[int r, int c] {
                    get {
                        if (c < 0 || r < 0)
                            return false;
                        if (r >= m_Grid.GetLength(0) || c >= m_Grid.GetLength(1))
                            return false;

                        return m_Grid[r, c] != Coord.UNINITIALISED;
                    }
                }

                public Coord offset { get { return m_Offset; } }

                /// <summary>
                /// First occupied cell scanning rows top to bottom and then columns left to right,
                /// in local coordinates. Returns UNINITIALISED when no cell is set.
                /// </summary>
                public Coord topLeft {
                    get {
                        for (int r = 0; r < m_Grid.GetLength(0); r++) {
                            for (int c = 0; c < m_Grid.GetLength(1); c++) {
                                if (m_Grid[r, c] != Coord.UNINITIALISED) {
                                    return new Coord(c, r);
                                }
                            }
                        }

                        return Coord.UNINITIALISED;
                    }
                }

                public Grid(Coord[] coordinates) {
                    Coord min, max;
                    LineUtils._FindBounds(coordinates, out min, out max);

                    // The minimum corner becomes local (0,0); for example, cells (3,5) and (4,5)
                    // give offset (3,5) and a 1-by-2 array.
                    m_Offset = min;

                    int w = max.x - min.x + 1;
                    int h = max.y - min.y + 1;

                    m_Grid = new Coord[h, w];

                    for (int r = 0; r < h; r++) {
                        for (int c = 0; c < w; c++) {
                            m_Grid[r, c] = Coord.UNINITIALISED;
                        }
                    }

                    Coord co;
                    for (int i = 0; i < coordinates.Length; i++) {
                        co = coordinates[i];
                        co -= m_Offset;

                        // Occupied slots hold the local coordinate; duplicates simply write the
                        // same slot again.
                        m_Grid[co.y, co.x] = co;
                    }
                }
            }

            /// <summary>
            /// Scales the unit points to world layout and pushes each one out along its normal by
            /// offset. Positive values grow the outline and negative values shrink it.
            /// </summary>
            public Vector2[] Offset(Vector2 topLeft, float cellSize, float cellSpacing, float offset) {
                Vector2[] points = new Vector2[this.points.Count];
                Offset(points, topLeft, cellSize, cellSpacing, offset);
                return points;
            }

            /// <summary>
            /// list must hold at least points.Count entries; it is overwritten in place.
            /// </summary>
            public void Offset(Vector2[] list, Vector2 topLeft, float cellSize, float cellSpacing, float offset) {
                float full = cellSize + cellSpacing;
                for (int j = 0; j < points.Count; j++) {
                    list[j] = topLeft + points[j] * full + normals[j] * offset;
                }
            }

            public Vector2[] Calculate(Vector2 topLeft, float cellSize, float cellSpacing) {
                Vector2[] points = new Vector2[this.points.Count];
                Update(points, topLeft, cellSize, cellSpacing);
                return points;
            }

            /// <summary>
            /// Plain scaling with no normal offset, written into a caller-owned array at least
            /// points.Count long.
            /// </summary>
            public void Update(Vector2[] list, Vector2 topLeft, float cellSize, float cellSpacing) {
                float full = cellSize + cellSpacing;
                for (int j = 0; j < points.Count; j++) {
                    list[j] = topLeft + points[j] * full;
                }
            }
        }

        /// <summary>
        /// Creates a child UI object that stretches over the whole parent rect and carries a
        /// UILineRenderer ready for points.
        /// </summary>
        public static UILineRenderer CreateEmptyLineRenderer(RectTransform parent, string name = "outline") {
            GameObject go = new GameObject(name, typeof(RectTransform));

            go.transform.SetParent(parent);
            RectTransform rt = go.transform as RectTransform;

            // SetParent keeps the world transform by default, so the local scale is reset to one
            // afterwards.
            rt.localScale = Vector3.one;

            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);

            rt.offsetMin = new Vector2(0, 0);
            rt.offsetMax = new Vector2(0, 0);

            UILineRenderer lr = go.AddComponent<UILineRenderer>();
            lr.color = Color.white;
            lr.LineJoins = UILineRenderer.JoinType.Miter;
            lr.LineCaps = true;
            // Not a raycast target, so the outline never takes clicks meant for the UI beneath it.
            lr.raycastTarget = false;

            return lr;
        }
    }
}
