/*
 * Manages a native grid map and the per-team selector maps used to search paths on it. The
 * constructor creates the native map, caches raw pointers to its grid and obstacle buffers, and
 * fetches eight team and eight ally selector maps that later calls reuse. DoFindPath runs a native
 * search and copies its result buffer into the caller's array. The pathway methods convert world
 * coordinates to cell indices, search one team's selector map and convert the resulting cells
 * back.
 */
namespace Collision {

using System;
using System.Runtime.InteropServices;

using Collision.swig;

public class GridMap : IDisposable
    {
        /// <summary>
        /// array pointer of all grids - for looking at grid data
        /// </summary>
        private unsafe byte* obstacleGrids;
        /// <summary>
        /// Both raw pointers are cached once by the constructor and returned as-is by GetGrids and
        /// GetObstacleGrids; nothing here refreshes them.
        /// </summary>
        private unsafe Grid* grids;
        /// <summary>
        /// Both arrays hold eight entries, so a teamIndex outside 0–7 throws
        /// IndexOutOfRangeException in the pathway methods.
        /// </summary>
        private SelectorMap[] selectorMaps;
        private SelectorMap[] allySelectorMaps;


        /// <summary>
        /// The SWIG object.
        /// </summary>
        internal swig.GridMap SwigObject { get; private set; }

        /// <summary>
        /// Count of the width grids of the grid map
        /// </summary>
        public int WidthCount { get; private set; }
        /// <summary>
        /// Count of the height grids of the grid map
        /// </summary>
        public int HeightCount { get; private set; }

        /// <summary>
        /// Length of one side of a grid.
        /// </summary>
        public float GridLength { get; private set; }

        /// <summary>
        /// Constructor of the <see cref="GridMap"/> class.
        /// </summary>
        /// <param name="widthCount">All invisible obstacles on the rectangle border is 1 grid large.</param>
        /// <param name="heightCount">All invisible obstacles on the rectangle border is 1 grid large.</param>
        /// <param name="gridLength">The length of one side of a grid.</param>
        public unsafe GridMap(int widthCount, int heightCount, float gridLength)

        {
            SwigObject = new swig.GridMap(widthCount, heightCount, gridLength);
            WidthCount = widthCount;
            HeightCount = heightCount;
            GridLength = gridLength;
            obstacleGrids = (byte*)SwigObject.GetObstaclesGrids(false).ToPointer();
            grids = (Grid*)SwigObject.GetGrids(false).ToPointer();

            selectorMaps = new SelectorMap[ 8 ];

            int i;
            for( i=0; i < 8; i++ )
            {
                selectorMaps[ i ] = SwigObject.GetSelectorMap( i, false );
            }

            allySelectorMaps = new SelectorMap[ 8 ];

            int i0;
            for ( i0 = 0; i0 < 8; i0++ )
            {
                allySelectorMaps[i0] = SwigObject.GetAllySelectorMap(i0, false);
            }
        }


        /// <summary>
        /// Destructor
        /// </summary>
        ~GridMap()
        {

            Dispose();
        }


        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                // A null SwigObject means Dispose has already run, so repeated calls, including
                // the one from the finalizer, return here.
                if (SwigObject == null) return;

                foreach (var selectorMap in selectorMaps)
                {
                    selectorMap.Dispose();
                }

                // Once this field is null, GetPathwayPoints fails with NullReferenceException.
                selectorMaps = null;

                foreach (var allySelectorMap in allySelectorMaps)
                {
                    allySelectorMap.Dispose();
                }
                



                SwigObject.Dispose();

                SwigObject = null;
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// Updates the map. Must not be called during a simulation update.
        /// </summary>
        public void Update()
        {
            SwigObject.Update();
        }

        /// <summary>
        /// find the path from start to end
        /// </summary>
        /// <returns>Returns <c>false</c> if the buffer is to small</returns>
        public unsafe bool DoFindPath(ref GridSearchAttribute attribute, ref GridSearchStartParameter startParameter, ref GridSearchEndParameter endParameter, int maxNode,
            ref PathFindingResultType result, Point[] points, ref int pointCount)
        {
            if (points == null) throw new ArgumentNullException();

            bool successful = true;

            // All three reads below pass the same Jump > 0 flag, so the result type, count and
            // points all come from one native result set.
            SwigObject.DoFindPath(ref attribute, ref startParameter, ref endParameter, maxNode);
            result = SwigObject.GetFindPathResultType(attribute.Jump > 0);
            pointCount = SwigObject.GetFindPathResultCount(attribute.Jump > 0);
            // When the result has more points than the array can hold, only the first
            // points.Length points are copied and false is returned. For example, 40 points into a
            // 32-slot array copies 32 points and sets pointCount to 32.
            if (pointCount > points.Length)
            {
                pointCount = points.Length;
                successful = false;
            }
            // Skipping a zero count avoids taking &points[0] of an empty array, which would throw.
            if (pointCount > 0)
            {
                fixed (Point* dataPoints = &points[0])
                {
                    // The byte count is pointCount × 8, two 4-byte floats per Point; for example,
                    // 32 points copy 256 bytes.
                    CopyMemory((IntPtr)dataPoints, SwigObject.GetFindPathResult(attribute.Jump > 0), pointCount * 4 * 2);
                }
            }
            return successful;
        }
        /// <summary>
        /// RtlMoveMemory copies Length raw bytes between the two addresses with no type or bounds
        /// checks.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);

        /// <summary>
        /// Follows the same flow as the other DoFindPath, but also passes thickness to the native
        /// search and returns result as out. It copies from GetFindPathResultPoints at 16 bytes per
        /// element (pointCount × 4 × 4); for example, 10 points copy 160 bytes.
        /// </summary>
        public unsafe bool DoFindPath(ref GridSearchAttribute attribute, ref GridSearchStartParameter startParameter, ref GridSearchEndParameter endParameter, int maxNode, int thickness,
            out PathFindingResultType result, PathFindingResultPoint[] points, out int pointCount)
        {
            if (points == null) throw new ArgumentNullException();

            bool successful = true;
            SwigObject.DoFindPath(ref attribute, ref startParameter, ref endParameter, maxNode, thickness);
            result = SwigObject.GetFindPathResultType(attribute.Jump > 0);
            pointCount = SwigObject.GetFindPathResultCount(attribute.Jump > 0);
            if (pointCount > points.Length)
            {
                pointCount = points.Length;
                successful = false;
            }
            if (pointCount > 0)
            {
                fixed (PathFindingResultPoint* dataPoints = &points[0])
                {
                    CopyMemory((IntPtr)dataPoints, SwigObject.GetFindPathResultPoints(attribute.Jump > 0), pointCount * 4 * 4);
                }
            }
            return successful;
        }

        public unsafe  Grid* GetGrids()
        {
            return grids;
        }

        public unsafe byte* GetObstacleGrids()
        {
            return obstacleGrids;
        }

        public unsafe void GetPathwayPoints(int teamIndex,
        float startX, float startY,
        float endX, float endY,
        bool forcedStart,
        bool forcedEnd,
        Point[] points,
        ref int count,
        ref bool result)
        {
            SelectorMap pMap = selectorMaps[teamIndex];

            // Coordinates are truncated to cell indices. With GridLength 10, startX 57 becomes
            // cell 5, and -5 becomes 0 because the int cast rounds toward zero. Both ends are
            // searched with size 0.
            pMap.FindPath( (int)(startX / GridLength), (int)(startY / GridLength), 0, (int)(endX / GridLength), (int)(endY / GridLength), 0, forcedStart, forcedEnd);

            // count is capped at points.Length, and result is the native success flag, read
            // separately, so a truncated copy can still report success.
            count = Math.Min(points.Length, pMap.GetResultCount());
            Point* pResults = (Point*)pMap.GetResultPoints().ToPointer();

            for (int i = 0; i < count; i++)
            {
                // Each result cell is mapped as cell × GridLength + GridLength / 2; for example,
                // with GridLength 32, cell (3,5) becomes (112,176).
                points[i].X = pResults[i].X * GridLength + GridLength / 2;
                points[i].Y = pResults[i].Y * GridLength + GridLength / 2;
            }

            result = pMap.IsResultSuceed();
        }
            
        /// <summary>
        /// The ally variant always forces both the start and the end. It sizes a new array to the
        /// native result count, so it never truncates and returns an empty array when no points
        /// come back, and it reports no success flag.
        /// </summary>
        public unsafe Point[] GetAllyPathwayPoints(int teamIndex,
        float startX, float startY,
        float endX, float endY)
        {
          SelectorMap pMap = allySelectorMaps[teamIndex];
          pMap.FindPath((int)(startX / GridLength), (int)(startY / GridLength), 0, (int)(endX / GridLength), (int)(endY / GridLength), 0, true, true);

          Point[] points;

          int count = pMap.GetResultCount();

          points = new Point[count];

          Point* pResults = (Point*)pMap.GetResultPoints().ToPointer();

          for (int i = 0; i < count; i++)
          {
            points[i].X = pResults[i].X * GridLength + GridLength / 2;
            points[i].Y = pResults[i].Y * GridLength + GridLength / 2;
          }

          return points;
        }
    }
}
