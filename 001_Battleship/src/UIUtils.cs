/*
 * Computes grid outlines for the UI. A flood fill from the grid's edge collects every empty cell
 * reachable from outside, segment trimming cuts lines at their mutual intersections, and a range
 * test tells whether a coordinate lies inside that outer region. The flood fill keeps its visited
 * set, queue and result in static lists shared by all calls, so each FindBorderCoords call resets
 * them first and overwrites the previous result. Line is a struct, so trimmed copies must be
 * written back to their list to take effect.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Battleship
{
    /// <summary>
    /// A segment from p1 to p2, with isBorder set false by the constructor; the private Equals
    /// treats a segment and its reverse as equal.
    /// </summary>
    [System.Serializable]
    public struct Line
    {
        public Vector2 p1, p2;
        public bool isBorder;

        public Line(Vector2 p1, Vector2 p2)
        {
            this.p1 = p1;
            this.p2 = p2;
            isBorder = false;
        }

        private bool Equals(Line other)
        {
            return (other.p1 == p1 && other.p2 == p2) || (other.p2 == p1 && other.p1 == p2);
        }
    }

    public static class UIUtils
    {
        /// <summary>
        /// Holds the last FindBorderCoords result, and that same instance is returned, so a caller
        /// keeping it sees it cleared and refilled by the next call.
        /// </summary>
        static List<Vector2>    s_BorderCoords = new List<Vector2>();
        static Queue<Vector2>   s_Neighbours = new Queue<Vector2>();
        static List<Vector2>    s_Visited = new List<Vector2>();

        /// <summary>
        /// Returns up to four orthogonal neighbours of cellCoord that lie on the grid and whose
        /// grid entry is null. y is bounded by bounds.w and x by bounds.h, matching how
        /// FindBorderCoords walks the grid; a cell at (0,0) can only yield its up and right
        /// neighbours.
        /// </summary>
        static List<Vector2> _GetNeighbours(Data.Grid gridData, Vector2 cellCoord)
        {
            var neighbours = new List<Vector2>();

            if (cellCoord.y > 0)
            {
                var testN = cellCoord + Vector2.down;
                if (gridData[(int)testN.x, (int)testN.y] == null)
                    neighbours.Add(testN);
            }

            if (cellCoord.y < gridData.bounds.w - 1)
            {
                var testN = cellCoord + Vector2.up;
                if (gridData[(int)testN.x, (int)testN.y] == null)
                    neighbours.Add(testN);
            }

            if (cellCoord.x > 0)
            {
                var testN = cellCoord + Vector2.left;
                if (gridData[(int)testN.x, (int)testN.y] == null)
                    neighbours.Add(testN);
            }

            if (cellCoord.x < gridData.bounds.h - 1)
            {
                var testN = cellCoord + Vector2.right;
                if (gridData[(int)testN.x, (int)testN.y] == null)
                    neighbours.Add(testN);
            }

            return neighbours;
        }

        /// <summary>
        /// Breadth-first fill from startCoord across null cells. A coord can be queued more than
        /// once, so the visited check happens on dequeue, and an occupied start coord adds nothing.
        /// </summary>
        static void VisitOuterBorders(Data.Grid gridData, Vector2 startCoord)
        {
            s_Neighbours.Enqueue(startCoord);
            while (s_Neighbours.Count > 0)
            {
                Vector2 currentCoord = s_Neighbours.Dequeue();

                if (!s_Visited.Contains(currentCoord) && gridData[(int)currentCoord.x, (int)currentCoord.y] == null)
                {
                    s_Visited.Add(currentCoord);
                    s_BorderCoords.Add(currentCoord);
                    var neighbours = _GetNeighbours(gridData, currentCoord);
                    foreach (var neighbour in neighbours)
                    {
                        s_Neighbours.Enqueue(neighbour);
                    }
                }
            }
        }

        /// <summary>
        /// True for coordinates on the outermost row or column, with x ranging to h - 1 and y to w
        /// - 1.
        /// </summary>
        static bool _IsBorderCoord(Data.Bounds b, Vector2 c)
        {
            return c.x == 0 || c.y == 0 || c.x == (b.h - 1) || c.y == (b.w - 1);
        }

        public static List<Vector2> FindBorderCoords(Data.Grid gridData)
        {
            s_Visited.Clear();
            s_Neighbours.Clear();
            s_BorderCoords.Clear();

            // Walks every cell index; with w = 4, i = 9 maps to x = 2, y = 1. Only edge cells seed
            // a fill, so an empty cell walled in by occupied cells is never reached and stays out
            // of the result.
            var numCells = gridData.bounds.w * gridData.bounds.h;
            for (var i = 0; i < numCells; i++)
            {
                var x = i / gridData.bounds.w;
                var y = i % gridData.bounds.w;
                var coord = new Vector2(x, y);

                if (_IsBorderCoord(gridData.bounds, coord) && !s_Visited.Contains(coord))
                {
                    VisitOuterBorders(gridData, coord);
                }
            }

            return s_BorderCoords;
        }

        /// <summary>
        /// Spawn an image at a position for debugging purposes
        /// </summary>
        static void _ShowIntersection(Transform parent, Vector2 pos)
        {
            var intersectionGo = new GameObject();
            intersectionGo.transform.SetParent(parent);
            var intersectionImage = intersectionGo.AddComponent<Image>();
            intersectionImage.color = Color.black;

            var rt = intersectionImage.GetComponent<RectTransform>();
            // Marker is a 10 by 10 black square anchored at pos in the parent's space.
            rt.sizeDelta = new Vector2(10, 10);
            rt.anchoredPosition = pos;
        }

        /// <summary>
        /// Accepts the point only when it lies inside the bounding boxes of both segments, then
        /// moves the nearer endpoint of each onto it, trimming both. For segment (0,0)-(10,0) and
        /// point (3,0), the distance to p1 is 3 and to p2 is 7, so p1 becomes (3,0); on a tie p2
        /// moves.
        /// </summary>
        static bool _UpdateSegmentIntersection(Vector2 intersection, ref Line segment1, ref Line segment2)
        {
            var intersects = (intersection.x >= Mathf.Min(segment1.p1.x, segment1.p2.x) &&
                              intersection.x <= Mathf.Max(segment1.p1.x, segment1.p2.x) &&
                              intersection.y >= Mathf.Min(segment1.p1.y, segment1.p2.y) &&
                              intersection.y <= Mathf.Max(segment1.p1.y, segment1.p2.y) &&

                              intersection.x >= Mathf.Min(segment2.p1.x, segment2.p2.x) &&
                              intersection.x <= Mathf.Max(segment2.p1.x, segment2.p2.x) &&
                              intersection.y >= Mathf.Min(segment2.p1.y, segment2.p2.y) &&
                              intersection.y <= Mathf.Max(segment2.p1.y, segment2.p2.y));

            if (intersects)
            {
                var dist1ToP1 = (intersection - segment1.p1).magnitude;
                var dist1ToP2 = (intersection - segment1.p2).magnitude;

                if (dist1ToP1 < dist1ToP2)
                    segment1.p1 = intersection;
                else
                    segment1.p2 = intersection;

                var dist2ToP1 = (intersection - segment2.p1).magnitude;
                var dist2ToP2 = (intersection - segment2.p2).magnitude;

                if (dist2ToP1 < dist2ToP2)
                    segment2.p1 = intersection;
                else
                    segment2.p2 = intersection;
            }
            return intersects;
        }

        public static void CheckLineIntersects(ref List<Line> lines, ref Line line, Transform intersectionContainer = null)
        {
            var linesLen = lines.Count;
            var intersection = Vector2.zero;
            for (var i = 0; i < linesLen; ++i)
            { 
                // testLine is a copy, so its trimming reaches the list only through the write-back
                // below. line is ref, so the caller's segment is trimmed as well, and each later
                // test uses the already trimmed line.
                Line testLine = lines[i];
                if (LineUtils.LineIntersection(testLine.p1, testLine.p2, line.p1, line.p2, ref intersection))
                {
                    var hasIntersected = _UpdateSegmentIntersection(intersection, ref testLine, ref line);
                    if (hasIntersected)
                    {
                        lines[i] = testLine;

                        // Debug markers appear only when a container is passed.
                        if (intersectionContainer != null)
                            _ShowIntersection(intersectionContainer, intersection);
                    }
                }
            }
        }

        /// <summary>
        /// True for an on-grid coordinate that the edge flood fill did not reach, meaning an
        /// occupied cell or an enclosed empty cell; off-grid coordinates give false.
        /// </summary>
        public static bool IsInsideBorder(Data.Bounds gridBounds, List<Vector2> borderCoords, Vector2 neighbourCoord)
        {
            return (neighbourCoord.x >= 0 && 
                neighbourCoord.y >= 0 && 
                neighbourCoord.x < gridBounds.h &&  
                neighbourCoord.y < gridBounds.w &&
                !borderCoords.Contains(neighbourCoord));
        }
    }
}
