/*
 * The entry points the swig proxies call, with the signatures they call. The native collision
 * module is not in the repo, so its work is written here as managed code (native/*.cs): each
 * handle is a GCHandle (NativeHandles) to the managed object that stands for the native one, and
 * raw pointers the proxies read (hit lists, path results, grids) point into unmanaged buffers.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Most entry points take or return a handle: constructors return the Self handle of a new object,
/// and most other calls turn their HandleRef back into that object through the typed helpers below,
/// then forward to it. The calls that do more are the query builders, the two CollisionUtls tests,
/// the GridObject bookkeeping and the overloads that fill in default arguments. A handle stays
/// usable only until its delete_ or Dispose_ entry point frees it.
/// </summary>
internal class CollisionModulePINVOKE {

  /// <summary>
  /// An exception the module leaves for the proxy to throw after the call (new_GridObject).
  /// </summary>
  public class SWIGPendingException {
    /// <summary>
    /// ThreadStatic gives each thread its own slot, so an exception set during a call on one thread
    /// is seen only by a Retrieve on that same thread, and calls on two threads cannot pick up each
    /// other's errors.
    /// </summary>
    [ThreadStatic]
    private static Exception pendingException;

    /// <summary>
    /// Checks without clearing; the slot stays set until Retrieve runs.
    /// </summary>
    public static bool Pending {
      get { return pendingException != null; }
    }

    /// <summary>
    /// Overwrites any exception still pending on this thread, so if two are set before a Retrieve
    /// only the later one is reported.
    /// </summary>
    public static void Set(Exception e) {
      pendingException = e;
    }

    /// <summary>
    /// Read-and-clear: the first call after Set returns the exception and empties the slot, so a
    /// second call returns null and the same error is not thrown twice.
    /// </summary>
    public static Exception Retrieve() {
      Exception e = pendingException;
      pendingException = null;
      return e;
    }
  }

  /// <summary>
  /// Each helper resolves a handle to its object as the type named in the helper; a circle or
  /// rectangle handle is read as a NativeCollisionObject, which is why the CollisionObjectCircle
  /// and CollisionObjectRectangle calls below use CollisionObject(self).
  /// </summary>
  private static NativeCollisionMap CollisionMap(HandleRef self) { return NativeHandles.Get<NativeCollisionMap>(self); }
  private static NativeCollisionObject CollisionObject(HandleRef self) { return NativeHandles.Get<NativeCollisionObject>(self); }
  private static NativeGridMap GridMap(HandleRef self) { return NativeHandles.Get<NativeGridMap>(self); }
  private static NativeGridObject GridObject(HandleRef self) { return NativeHandles.Get<NativeGridObject>(self); }
  private static NativeObstacleObject ObstacleObject(HandleRef self) { return NativeHandles.Get<NativeObstacleObject>(self); }
  private static NativePathFindingObject PathFindingObject(HandleRef self) { return NativeHandles.Get<NativePathFindingObject>(self); }
  private static NativeSelectorMap SelectorMap(HandleRef self) { return NativeHandles.Get<NativeSelectorMap>(self); }

  /// <summary>
  /// The query builders fill only the QueryShape fields their Kind uses and leave the rest at their
  /// defaults; each caller keeps the shape in a local so it can be passed by ref to IsHit or
  /// GetHit.
  /// </summary>
  private static QueryShape Point(float x, float y) { return new QueryShape { Kind = QueryKind.Point, X = x, Y = y }; }
  private static QueryShape Circle(float x, float y, float radius) { return new QueryShape { Kind = QueryKind.Circle, X = x, Y = y, Radius = radius }; }
  /// <summary>
  /// Line keeps both ends plus a radius; with 0f the query is a plain segment, as in
  /// IsHitLine__SWIG_1 and GetHitLine__SWIG_0.
  /// </summary>
  private static QueryShape Line(float sx, float sy, float ex, float ey, float radius) { return new QueryShape { Kind = QueryKind.Line, X = sx, Y = sy, EndX = ex, EndY = ey, Radius = radius }; }
  /// <summary>
  /// Rectangle takes full side lengths and stores halves: width 4 and height 2 become HalfWidth 2
  /// and HalfHeight 1, with Rotation carried over unchanged.
  /// </summary>
  private static QueryShape Rectangle(float x, float y, float width, float height, float rotation) { return new QueryShape { Kind = QueryKind.Rectangle, X = x, Y = y, HalfWidth = width * 0.5f, HalfHeight = height * 0.5f, Rotation = rotation }; }

  // CollisionMap

  public static IntPtr new_CollisionMap(float sideLength, byte layerCount) { return new NativeCollisionMap(sideLength, layerCount).Self; }
  /// <summary>
  /// Delete runs while the handle is still registered, then Free releases it; after this the
  /// HandleRef must not be passed to any entry point again. The other delete_ and Dispose_ entries
  /// keep the same order.
  /// </summary>
  public static void delete_CollisionMap(HandleRef self) { CollisionMap(self).Delete(); NativeHandles.Free(self); }
  /// <summary>
  /// Returns what the map's Add reports, whereas the reassigned variant below drops that result.
  /// </summary>
  public static bool CollisionMap_AddCollision(HandleRef self, HandleRef pCollision) { return CollisionMap(self).Add(CollisionObject(pCollision)); }
  public static bool CollisionMap_RemoveCollision(HandleRef self, HandleRef pCollision) { return CollisionMap(self).Remove(CollisionObject(pCollision)); }
  /// <summary>
  /// Same Add as AddCollision; the bool is discarded because this entry point returns void.
  /// </summary>
  public static void CollisionMap_AddReassignedCollision(HandleRef self, HandleRef pCollision) { CollisionMap(self).Add(CollisionObject(pCollision)); }
  /// <summary>
  /// Clear's bool result is passed straight through.
  /// </summary>
  public static bool CollisionMap_ClearCollision(HandleRef self) { return CollisionMap(self).Clear(); }
  /// <summary>Queries scan the live object list, so there is nothing to re-index.</summary>
  public static void CollisionMap_Update(HandleRef self) { }

  /// <summary>
  /// IsHit answers whether anything is hit; the GetHit form builds the same query shape but returns
  /// nothing, its hits being read afterwards through the user-data pointer and hit count of the
  /// map. The attribute is passed on by ref as received.
  /// </summary>
  public static bool CollisionMap_IsHitPoint(HandleRef self, float x, float y, ref CollisionObjectAttribute attribute) {
    var query = Point(x, y);
    return CollisionMap(self).IsHit(ref query, ref attribute);
  }

  /// <summary>
  /// Nothing is returned; read CollisionMap_GetHitCollisionObjectCount and the user-data array
  /// pointer from this map afterwards to see what was hit.
  /// </summary>
  public static void CollisionMap_GetHitPoint(HandleRef self, float x, float y, ref CollisionObjectAttribute attribute) {
    var query = Point(x, y);
    CollisionMap(self).GetHit(ref query, ref attribute);
  }

  public static bool CollisionMap_IsHitCircle(HandleRef self, float x, float y, float radius, ref CollisionObjectAttribute attribute) {
    var query = Circle(x, y, radius);
    return CollisionMap(self).IsHit(ref query, ref attribute);
  }

  public static void CollisionMap_GetHitCircle(HandleRef self, float x, float y, float radius, ref CollisionObjectAttribute attribute) {
    var query = Circle(x, y, radius);
    CollisionMap(self).GetHit(ref query, ref attribute);
  }

  /// <summary>targetRadius widens the line: it hits what lies within that distance of it.</summary>
  public static bool CollisionMap_IsHitLine__SWIG_0(HandleRef self, float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute, float targetRadius) {
    var query = Line(startx, starty, endx, endy, targetRadius);
    return CollisionMap(self).IsHit(ref query, ref attribute);
  }

  public static bool CollisionMap_IsHitLine__SWIG_1(HandleRef self, float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute) {
    // Same line test with targetRadius fixed at 0f, so only the segment itself is tested.
    var query = Line(startx, starty, endx, endy, 0f);
    return CollisionMap(self).IsHit(ref query, ref attribute);
  }

  public static void CollisionMap_GetHitLine__SWIG_0(HandleRef self, float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute) {
    // The GetHit form for a bare segment: radius 0f, like IsHitLine__SWIG_1.
    var query = Line(startx, starty, endx, endy, 0f);
    CollisionMap(self).GetHit(ref query, ref attribute);
  }

  /// <summary>
  /// Here the radius comes first in the argument list, ahead of the start point, unlike
  /// IsHitLine__SWIG_0 where targetRadius is last; the builder puts it back into Line's radius slot
  /// either way.
  /// </summary>
  public static void CollisionMap_GetHitLine__SWIG_1(HandleRef self, float radius, float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute) {
    var query = Line(startx, starty, endx, endy, radius);
    CollisionMap(self).GetHit(ref query, ref attribute);
  }

  /// <summary>
  /// Width and height are full sides; the Rectangle builder halves them and keeps rotation as
  /// given.
  /// </summary>
  public static bool CollisionMap_IsHitRectangle(HandleRef self, float x, float y, float width, float height, float rotation, ref CollisionObjectAttribute attribute) {
    var query = Rectangle(x, y, width, height, rotation);
    return CollisionMap(self).IsHit(ref query, ref attribute);
  }

  public static void CollisionMap_GetHitRectangle(HandleRef self, float x, float y, float width, float height, float rotation, ref CollisionObjectAttribute attribute) {
    var query = Rectangle(x, y, width, height, rotation);
    CollisionMap(self).GetHit(ref query, ref attribute);
  }

  /// <summary>
  /// Raw pointer into the map's hit list; read it together with the count below from the same map.
  /// </summary>
  public static IntPtr CollisionMap_GetHitCollisionObjectUserDataArrayPointer(HandleRef self) { return CollisionMap(self).HitUserDataPointer; }
  /// <summary>
  /// Number of entries behind that pointer; with 0 there are no entries to read.
  /// </summary>
  public static int CollisionMap_GetHitCollisionObjectCount(HandleRef self) { return CollisionMap(self).HitCount; }

  // CollisionObject

  public static void delete_CollisionObject(HandleRef self) { CollisionObject(self).Delete(); NativeHandles.Free(self); }
  /// <summary>
  /// Position setters write straight to the object; the collision map keeps no index to refresh
  /// (see CollisionMap_Update), so the new position is what the next query sees.
  /// </summary>
  public static void CollisionObject_SetPosX(HandleRef self, float x) { CollisionObject(self).X = x; }
  public static void CollisionObject_SetPosY(HandleRef self, float y) { CollisionObject(self).Y = y; }
  public static float CollisionObject_GetPosX(HandleRef self) { return CollisionObject(self).X; }
  public static float CollisionObject_GetPosY(HandleRef self) { return CollisionObject(self).Y; }
  public static bool CollisionObject_GetHit(HandleRef self) { return CollisionObject(self).Hit; }
  public static void CollisionObject_SetHit(HandleRef self, bool isHit) { CollisionObject(self).Hit = isHit; }
  /// <summary>
  /// Team and TeamMask are two separate ints on the object, each read and written on its own.
  /// </summary>
  public static int CollisionObject_GetTeam(HandleRef self) { return CollisionObject(self).Team; }
  public static void CollisionObject_SetTeam(HandleRef self, int team) { CollisionObject(self).Team = team; }
  public static int CollisionObject_GetTeamMask(HandleRef self) { return CollisionObject(self).TeamMask; }
  public static void CollisionObject_SetTeamMask(HandleRef self, int team) { CollisionObject(self).TeamMask = team; }
  /// <summary>
  /// TypeGroup and TypeMask are ushort, while Group below is uint; each value passes through
  /// without conversion.
  /// </summary>
  public static ushort CollisionObject_GetTypeGroup(HandleRef self) { return CollisionObject(self).TypeGroup; }
  public static ushort CollisionObject_GetTypeMask(HandleRef self) { return CollisionObject(self).TypeMask; }
  public static void CollisionObject_SetTypeGroup(HandleRef self, ushort value) { CollisionObject(self).TypeGroup = value; }
  public static void CollisionObject_SetTypeMask(HandleRef self, ushort value) { CollisionObject(self).TypeMask = value; }
  public static uint CollisionObject_GetGroup(HandleRef self) { return CollisionObject(self).Group; }
  public static void CollisionObject_SetGroup(HandleRef self, uint group) { CollisionObject(self).Group = group; }
  /// <summary>
  /// The ObjectType enum is cast to int; the CollisionObjectCircle and CollisionObjectRectangle
  /// versions read the same field.
  /// </summary>
  public static int CollisionObject_GetObjectType(HandleRef self) { return (int)CollisionObject(self).Type; }
  public static IntPtr CollisionObject_GetUserData(HandleRef self) { return CollisionObject(self).UserData; }
  /// <summary>
  /// UserData and UserData2 are IntPtr values stored and returned as given; this code never reads
  /// what they point at.
  /// </summary>
  public static void CollisionObject_SetUserData(HandleRef self, IntPtr pUserData) { CollisionObject(self).UserData = pUserData; }
  public static IntPtr CollisionObject_GetUserData2(HandleRef self) { return CollisionObject(self).UserData2; }
  public static void CollisionObject_SetUserData2(HandleRef self, IntPtr pUserData2) { CollisionObject(self).UserData2 = pUserData2; }
  /// <summary>
  /// Returns the object's own handle, the same value its constructor entry point returned.
  /// </summary>
  public static IntPtr CollisionObject_GetThis(HandleRef self) { return CollisionObject(self).Self; }

  // CollisionObjectCircle: the circle is the collision object itself, so the upcast keeps the handle.

  public static IntPtr new_CollisionObjectCircle(HandleRef pManager, float radius, ushort group, ushort mask) {
    // Built with ObjectType.Circle and the given group and mask; the radius is written after
    // construction.
    var circle = new NativeCollisionObject(CollisionMap(pManager), ObjectType.Circle, group, mask);
    circle.Radius = radius;
    return circle.Self;
  }

  /// <summary>
  /// Returns cPtr unchanged, so the circle proxy and its CollisionObject base proxy hold one handle
  /// to one object.
  /// </summary>
  public static IntPtr CollisionObjectCircle_SWIGUpcast(IntPtr cPtr) { return cPtr; }
  /// <summary>
  /// Deletes through delete_CollisionObject, so a circle and a plain collision object tear down the
  /// same way and their one shared handle is freed once.
  /// </summary>
  public static void delete_CollisionObjectCircle(HandleRef self) { delete_CollisionObject(self); }
  public static void CollisionObjectCircle_SetPosX(HandleRef self, float x) { CollisionObject(self).X = x; }
  public static void CollisionObjectCircle_SetPosY(HandleRef self, float y) { CollisionObject(self).Y = y; }
  public static float CollisionObjectCircle_GetPosX(HandleRef self) { return CollisionObject(self).X; }
  public static float CollisionObjectCircle_GetPosY(HandleRef self) { return CollisionObject(self).Y; }
  /// <summary>
  /// The same Radius field that PathFindingObject_GetRadius reads through its Circle.
  /// </summary>
  public static float CollisionObjectCircle_GetRadius(HandleRef self) { return CollisionObject(self).Radius; }
  public static void CollisionObjectCircle_SetRadius(HandleRef self, float radius) { CollisionObject(self).Radius = radius; }
  public static int CollisionObjectCircle_GetObjectType(HandleRef self) { return (int)CollisionObject(self).Type; }

  // CollisionObjectRectangle: width and height are the full sides around the position.

  public static IntPtr new_CollisionObjectRectangle__SWIG_0(HandleRef pManager, float width, float height, ushort group, ushort mask) {
    // The unrotated overload: forwards with rotation 0f.
    return new_CollisionObjectRectangle__SWIG_1(pManager, width, height, 0f, group, mask);
  }

  public static IntPtr new_CollisionObjectRectangle__SWIG_1(HandleRef pManager, float width, float height, float rotation, ushort group, ushort mask) {
    // Type is ObjectType.Rectangle; width, height and rotation are written after construction.
    var rectangle = new NativeCollisionObject(CollisionMap(pManager), ObjectType.Rectangle, group, mask);
    rectangle.Width = width;
    rectangle.Height = height;
    rectangle.Rotation = rotation;
    return rectangle.Self;
  }

  /// <summary>
  /// The same handle-keeping upcast as the circle's.
  /// </summary>
  public static IntPtr CollisionObjectRectangle_SWIGUpcast(IntPtr cPtr) { return cPtr; }
  public static void delete_CollisionObjectRectangle(HandleRef self) { delete_CollisionObject(self); }
  public static void CollisionObjectRectangle_SetPosX(HandleRef self, float x) { CollisionObject(self).X = x; }
  public static void CollisionObjectRectangle_SetPosY(HandleRef self, float y) { CollisionObject(self).Y = y; }
  public static float CollisionObjectRectangle_GetPosX(HandleRef self) { return CollisionObject(self).X; }
  public static float CollisionObjectRectangle_GetPosY(HandleRef self) { return CollisionObject(self).Y; }
  public static float CollisionObjectRectangle_GetWidth(HandleRef self) { return CollisionObject(self).Width; }
  public static float CollisionObjectRectangle_GetHeight(HandleRef self) { return CollisionObject(self).Height; }
  public static float CollisionObjectRectangle_GetRotation(HandleRef self) { return CollisionObject(self).Rotation; }
  public static void CollisionObjectRectangle_SetRotation(HandleRef self, float rotation) { CollisionObject(self).Rotation = rotation; }
  public static int CollisionObjectRectangle_GetObjectType(HandleRef self) { return (int)CollisionObject(self).Type; }

  // CollisionUtls

  public static bool CollisionUtls_IsHit__SWIG_0(float x1, float y1, float radius1, float x2, float y2, float radius2) {
    // Comparing squared distances avoids a square root. The test is strict, so circles that only
    // touch do not hit: centres 3 and 4 apart on the axes give 25, radii 2 and 3 give (2 + 3)^2 =
    // 25, and 25 < 25 is false.
    float dx = x2 - x1, dy = y2 - y1;
    return dx * dx + dy * dy < (radius1 + radius2) * (radius1 + radius2);
  }

  /// <summary>A circle against an axis-aligned rectangle of width2 x height2 centred at (x2, y2).</summary>
  public static bool CollisionUtls_IsHit__SWIG_1(float x1, float y1, float radius1, float x2, float y2, float width2, float height2) {
    // The circle centre is moved into the rectangle's frame by subtracting (x2, y2), and the full
    // sides are halved; the hit holds only when BoxDistance's result is strictly below radius1. No
    // rotation is applied.
    return Geometry.BoxDistance(x1 - x2, y1 - y2, width2 * 0.5f, height2 * 0.5f) < radius1;
  }

  /// <summary>
  /// A fresh empty object is registered only so the proxy gets a handle it can free; the two IsHit
  /// tests above are static and never use it.
  /// </summary>
  public static IntPtr new_CollisionUtls() { return NativeHandles.Add(new object()); }
  public static void delete_CollisionUtls(HandleRef self) { NativeHandles.Free(self); }

  // GridMap

  public static IntPtr new_GridMap(int widthCount, int heightCount, float gridLength) { return new NativeGridMap(widthCount, heightCount, gridLength).Self; }
  /// <summary>
  /// Delete then Free, in the same order as for the collision map.
  /// </summary>
  public static void delete_GridMap(HandleRef self) { GridMap(self).Delete(); NativeHandles.Free(self); }
  /// <summary>
  /// Both axes share one IsGridChanged call; X and Y differ only in which coordinates the caller
  /// passes.
  /// </summary>
  public static bool GridMap_IsGridChangedX(HandleRef self, float x, float beforeX, int size, int beforeSize) { return GridMap(self).IsGridChanged(x, beforeX, size, beforeSize); }
  public static bool GridMap_IsGridChangedY(HandleRef self, float y, float beforeY, int size, int beforeSize) { return GridMap(self).IsGridChanged(y, beforeY, size, beforeSize); }
  /// <summary>
  /// Forwards to the map's Update; the GridObject entry points below only set the map's Dirty flag
  /// and never call this themselves.
  /// </summary>
  public static void GridMap_Update(HandleRef self) { GridMap(self).Update(); }

  public static void GridMap_DoFindPath__SWIG_0(HandleRef self, ref GridSearchAttribute attribute, ref GridSearchStartParameter startParameter, ref GridSearchEndParameter endParameter, int maxNode, int thickness) {
    // Nothing is returned: read the outcome with the GetFindPathResult calls below, passing the
    // jump flag of the layer that was searched.
    GridMap(self).DoFindPath(ref attribute, ref startParameter, ref endParameter, maxNode, thickness);
  }

  public static void GridMap_DoFindPath__SWIG_1(HandleRef self, ref GridSearchAttribute attribute, ref GridSearchStartParameter startParameter, ref GridSearchEndParameter endParameter, int maxNode) {
    // The overload without thickness searches with thickness 1.
    GridMap(self).DoFindPath(ref attribute, ref startParameter, ref endParameter, maxNode, 1);
  }

  /// <summary>
  /// Layer(jump) picks which layer's results to read; each layer keeps its own result type, count
  /// and buffers.
  /// </summary>
  public static PathFindingResultType GridMap_GetFindPathResultType(HandleRef self, bool jump) { return GridMap(self).Layer(jump).ResultType; }
  public static int GridMap_GetFindPathResultCount(HandleRef self, bool jump) { return GridMap(self).Layer(jump).ResultCount; }
  /// <summary>
  /// Both return raw pointers into the layer's buffers; read them with the ResultCount of the same
  /// layer.
  /// </summary>
  public static IntPtr GridMap_GetFindPathResult(HandleRef self, bool jump) { return GridMap(self).Layer(jump).Result.Pointer; }
  public static IntPtr GridMap_GetFindPathResultPoints(HandleRef self, bool jump) { return GridMap(self).Layer(jump).ResultPoints.Pointer; }
  /// <summary>
  /// Each cell behind this pointer is a Grid struct of four bytes; ObstacleGrids below is a second
  /// buffer of the same layer.
  /// </summary>
  public static IntPtr GridMap_GetGrids(HandleRef self, bool jump) { return GridMap(self).Layer(jump).Grids.Pointer; }
  public static IntPtr GridMap_GetObstaclesGrids(HandleRef self, bool jump) { return GridMap(self).Layer(jump).ObstacleGrids.Pointer; }
  public static float GridMap_GetGridLength(HandleRef self) { return GridMap(self).GridLength; }
  public static int GridMap_GetWidthCount(HandleRef self) { return GridMap(self).Width; }
  public static int GridMap_GetHeightCount(HandleRef self) { return GridMap(self).Height; }
  /// <summary>
  /// teamIndex indexes the layer's Selectors directly with no check here; the result is the
  /// existing selector's Self, and no new object is created.
  /// </summary>
  public static IntPtr GridMap_GetSelectorMap(HandleRef self, int teamIndex, bool jump) { return GridMap(self).Layer(jump).Selectors[teamIndex].Self; }
  /// <summary>
  /// Ally selectors are a parallel collection indexed the same way.
  /// </summary>
  public static IntPtr GridMap_GetAllySelectorMap(HandleRef self, int teamIndex, bool jump) { return GridMap(self).Layer(jump).AllySelectors[teamIndex].Self; }

  public static bool GridMap_CanPathThrough(HandleRef self, int teamIndex, bool jump, float startX, float startY, float endX, float endY) {
    // Takes the team index and jump flag as separate arguments rather than through a
    // GridSearchAttribute as DoFindPath does.
    return GridMap(self).CanPathThrough(teamIndex, jump, startX, startY, endX, endY);
  }

  // SelectorMap

  public static int SelectorMap_GetLabelValue(HandleRef self, int x, int y) { return SelectorMap(self).GetLabelValue(x, y); }

  public static void SelectorMap_FindPath(HandleRef self, int startX, int startY, int startSize, int endX, int endY, int endSize, bool forcedStart, bool forcedEnd) {
    // Fills the selector's result; read ResultPointer, ResultCount and Succeed afterwards.
    // forcedStart and forcedEnd pass through unchanged.
    SelectorMap(self).FindPath(startX, startY, startSize, endX, endY, endSize, forcedStart, forcedEnd);
  }

  public static IntPtr SelectorMap_GetResultPoints(HandleRef self) { return SelectorMap(self).ResultPointer; }
  public static int SelectorMap_GetResultCount(HandleRef self) { return SelectorMap(self).ResultCount; }
  /// <summary>
  /// Success flag of the selector's latest FindPath.
  /// </summary>
  public static bool SelectorMap_IsResultSuceed(HandleRef self) { return SelectorMap(self).Succeed; }

  // GridObject: a grid map entry that blocks its cells while hit and marks them with its type.

  public static IntPtr new_GridObject(HandleRef map) {
    // Resolve the map first: a null map leaves an ArgumentNullException pending for the proxy and
    // returns IntPtr.Zero, so no object is made or registered.
    var grid = GridMap(map);
    if (grid == null) {
      SWIGPendingException.Set(new ArgumentNullException("map"));
      return IntPtr.Zero;
    }
    // The object keeps a reference to its map, which delete_GridObject and every setter use to
    // reach the map's list and Dirty flag.
    var gridObject = new NativeGridObject { Grid = grid };
    // The object is added to the map's list and the map is marked Dirty before any handle exists.
    grid.GridObjects.Add(gridObject);
    grid.Dirty = true;
    // Only now is a handle made for the object; this is the handle delete_GridObject later frees.
    return NativeHandles.Add(gridObject);
  }

  public static void delete_GridObject(HandleRef self) {
    // Unregisters from the map's list and marks the map Dirty before freeing the handle, reaching
    // the map through the reference set in new_GridObject; there is no Delete call on the grid
    // object itself.
    var gridObject = GridObject(self);
    gridObject.Grid.GridObjects.Remove(gridObject);
    gridObject.Grid.Dirty = true;
    NativeHandles.Free(self);
  }

  /// <summary>
  /// Shared by every GridObject setter: it marks the owning map Dirty before handing back the
  /// object, so any property write flags the map, even one that stores the same value again; the
  /// getters use GridObject and leave Dirty alone.
  /// </summary>
  private static NativeGridObject Changed(HandleRef self) {
    var gridObject = GridObject(self);
    gridObject.Grid.Dirty = true;
    return gridObject;
  }

  public static bool GridObject_GetHit(HandleRef self) { return GridObject(self).Hit; }
  /// <summary>
  /// Setting Hit to false flags the map just as setting it to true does.
  /// </summary>
  public static void GridObject_SetHit(HandleRef self, bool hit) { Changed(self).Hit = hit; }
  public static float GridObject_GetPositionX(HandleRef self) { return GridObject(self).X; }
  public static void GridObject_SetPositionX(HandleRef self, float positionX) { Changed(self).X = positionX; }
  public static float GridObject_GetPositionY(HandleRef self) { return GridObject(self).Y; }
  public static void GridObject_SetPositionY(HandleRef self, float positionY) { Changed(self).Y = positionY; }
  public static int GridObject_GetSize(HandleRef self) { return GridObject(self).Size; }
  public static void GridObject_SetSize(HandleRef self, int size) { Changed(self).Size = size; }
  public static int GridObject_GetType(HandleRef self) { return GridObject(self).Type; }
  public static void GridObject_SetType(HandleRef self, int type) { Changed(self).Type = type; }
  public static int GridObject_GetTeam(HandleRef self) { return GridObject(self).Team; }
  public static void GridObject_SetTeam(HandleRef self, int team) { Changed(self).Team = team; }
  public static bool GridObject_GetFixed(HandleRef self) { return GridObject(self).Fixed; }
  public static void GridObject_SetFixed(HandleRef self, bool value) { Changed(self).Fixed = value; }
  public static int GridObject_GetTeamIndex(HandleRef self) { return GridObject(self).TeamIndex; }
  public static void GridObject_SetTeamIndex(HandleRef self, int value) { Changed(self).TeamIndex = value; }
  public static bool GridObject_GetJumped(HandleRef self) { return GridObject(self).Jumped; }
  public static void GridObject_SetJumped(HandleRef self, bool jumped) { Changed(self).Jumped = jumped; }

  // ObstacleObject: a footprint of size cells on the grid map plus its circle on the collision map.

  public static IntPtr new_ObstacleObject(HandleRef gridMap, HandleRef colMap, HandleRef col, int size, float width, float height, ushort typegroup, ushort typemask) {
    // The existing collision object passed as col becomes the obstacle's circle; its TypeGroup and
    // TypeMask are overwritten with typegroup and typemask before construction, so the new values
    // are also seen through the circle's own handle.
    var circle = CollisionObject(col);
    circle.TypeGroup = typegroup;
    circle.TypeMask = typemask;
    return new NativeObstacleObject(GridMap(gridMap), circle, size, width, height).Self;
  }

  /// <summary>
  /// Dispose runs first, then the handle is freed.
  /// </summary>
  public static void ObstacleObject_Dispose_(HandleRef self) { ObstacleObject(self).Dispose(); NativeHandles.Free(self); }
  /// <summary>
  /// Returns the circle's handle, the same one passed in as col when the obstacle was made.
  /// </summary>
  public static IntPtr ObstacleObject_GetCollisionPtr(HandleRef self) { return ObstacleObject(self).Circle.Self; }
  public static float ObstacleObject_GetPositionX(HandleRef self) { return ObstacleObject(self).X; }
  public static void ObstacleObject_SetPositionX(HandleRef self, float value) { ObstacleObject(self).X = value; }
  public static float ObstacleObject_GetPositionY(HandleRef self) { return ObstacleObject(self).Y; }
  public static void ObstacleObject_SetPositionY(HandleRef self, float value) { ObstacleObject(self).Y = value; }
  /// <summary>
  /// Hit, the type values, team, team mask and group of an obstacle all live on its circle, so
  /// writes here and through the circle's own handle change the same values.
  /// </summary>
  public static bool ObstacleObject_GetIsHit(HandleRef self) { return ObstacleObject(self).Circle.Hit; }
  public static void ObstacleObject_SetIsHit(HandleRef self, bool value) { ObstacleObject(self).Circle.Hit = value; }
  public static ushort ObstacleObject_GetTypeGroup(HandleRef self) { return ObstacleObject(self).Circle.TypeGroup; }
  public static void ObstacleObject_SetTypeGroup(HandleRef self, ushort value) { ObstacleObject(self).Circle.TypeGroup = value; }
  public static ushort ObstacleObject_GetTypeMask(HandleRef self) { return ObstacleObject(self).Circle.TypeMask; }
  public static void ObstacleObject_SetTypeMask(HandleRef self, ushort value) { ObstacleObject(self).Circle.TypeMask = value; }
  public static int ObstacleObject_GetMyTeam(HandleRef self) { return ObstacleObject(self).Circle.Team; }
  public static void ObstacleObject_SetMyTeam(HandleRef self, int value) { ObstacleObject(self).Circle.Team = value; }
  public static int ObstacleObject_GetTeamMask(HandleRef self) { return ObstacleObject(self).Circle.TeamMask; }
  public static void ObstacleObject_SetTeamMask(HandleRef self, int value) { ObstacleObject(self).Circle.TeamMask = value; }
  public static int ObstacleObject_GetPathFindingTeam(HandleRef self) { return ObstacleObject(self).PathFindingTeam; }
  /// <summary>
  /// PathFindingTeam, EnableGrid, TeamIndex and Jumped setters call Changed after the write; the
  /// position, IsFixed, IsDisposed, Width and Height setters only store the value.
  /// </summary>
  public static void ObstacleObject_SetPathFindingTeam(HandleRef self, int value) { var o = ObstacleObject(self); o.PathFindingTeam = value; o.Changed(); }
  public static uint ObstacleObject_GetGroup(HandleRef self) { return ObstacleObject(self).Circle.Group; }
  public static void ObstacleObject_SetGroup(HandleRef self, uint group) { ObstacleObject(self).Circle.Group = group; }
  public static int ObstacleObject_GetSize(HandleRef self) { return ObstacleObject(self).Size; }
  public static bool ObstacleObject_GetEnableGrid(HandleRef self) { return ObstacleObject(self).EnableGrid; }
  public static void ObstacleObject_SetEnableGrid(HandleRef self, bool value) { var o = ObstacleObject(self); o.EnableGrid = value; o.Changed(); }
  public static int ObstacleObject_GetTeamIndex(HandleRef self) { return ObstacleObject(self).TeamIndex; }
  public static void ObstacleObject_SetTeamIndex(HandleRef self, int value) { var o = ObstacleObject(self); o.TeamIndex = value; o.Changed(); }
  public static bool ObstacleObject_GetIsFixed(HandleRef self) { return ObstacleObject(self).IsFixed; }
  public static void ObstacleObject_SetIsFixed(HandleRef self, bool value) { ObstacleObject(self).IsFixed = value; }
  public static bool ObstacleObject_GetJumped(HandleRef self) { return ObstacleObject(self).Jumped; }
  public static void ObstacleObject_SetJumped(HandleRef self, bool value) { var o = ObstacleObject(self); o.Jumped = value; o.Changed(); }
  public static bool ObstacleObject_IsDisposed_get(HandleRef self) { return ObstacleObject(self).IsDisposed; }
  /// <summary>
  /// IsDisposed is read and written as given; setting it does not call Dispose.
  /// </summary>
  public static void ObstacleObject_IsDisposed_set(HandleRef self, bool value) { ObstacleObject(self).IsDisposed = value; }
  public static float ObstacleObject_Width_get(HandleRef self) { return ObstacleObject(self).Width; }
  public static void ObstacleObject_Width_set(HandleRef self, float value) { ObstacleObject(self).Width = value; }
  public static float ObstacleObject_Height_get(HandleRef self) { return ObstacleObject(self).Height; }
  public static void ObstacleObject_Height_set(HandleRef self, float value) { ObstacleObject(self).Height = value; }
  public static bool ObstacleObject_IsHitToCircle(HandleRef self, float posX, float posY, float radius) { return ObstacleObject(self).IsHitToCircle(posX, posY, radius); }

  // PathFindingObject

  public static IntPtr new_PathFindingObject(HandleRef gridMap, HandleRef colMap, HandleRef col, int size, float radius, ushort typegroup, ushort typemask, ushort stayedGroup) {
    // Unlike new_ObstacleObject, both maps and the collision object go to the constructor together
    // with size, radius, both type values and stayedGroup; TypeGroup and TypeMask are not written
    // to the circle here.
    return new NativePathFindingObject(GridMap(gridMap), CollisionMap(colMap), CollisionObject(col), size, radius, typegroup, typemask, stayedGroup).Self;
  }

  /// <summary>
  /// Dispose runs, then the handle is freed; Free, Stop and Remove below only forward and keep the
  /// handle valid.
  /// </summary>
  public static void PathFindingObject_Dispose_(HandleRef self) { PathFindingObject(self).Dispose(); NativeHandles.Free(self); }
  public static void PathFindingObject_Free(HandleRef self) { PathFindingObject(self).Free(); }
  public static void PathFindingObject_Stop(HandleRef self) { PathFindingObject(self).Stop(); }
  public static void PathFindingObject_Remove(HandleRef self) { PathFindingObject(self).Remove(); }
  public static void PathFindingObject_Update(HandleRef self) { PathFindingObject(self).Update(); }
  /// <summary>
  /// UpdatePathSync and UpdatePath end in the same UpdatePath call.
  /// </summary>
  public static void PathFindingObject_UpdatePathSync(HandleRef self) { PathFindingObject(self).UpdatePath(); }
  /// <summary>The path is computed at once on the caller's thread, whatever the thread number.</summary>
  public static void PathFindingObject_UpdatePath(HandleRef self, int threadNumber) { PathFindingObject(self).UpdatePath(); }
  /// <summary>
  /// velX, velY and push are forwarded; the bool comes from the object's TryMove.
  /// </summary>
  public static bool PathFindingObject_TryMove(HandleRef self, float velX, float velY, bool push) { return PathFindingObject(self).TryMove(velX, velY, push); }
  public static int PathFindingObject_GetState(HandleRef self) { return PathFindingObject(self).State; }

  /// <summary>
  /// Overloads without remainingTime pass 0.
  /// </summary>
  public static void PathFindingObject_MoveWithOffset__SWIG_0(HandleRef self, float posX, float posY, float offsetX, float offsetY, int remainingTime) { PathFindingObject(self).MoveWithOffset(posX, posY, offsetX, offsetY, remainingTime); }
  public static void PathFindingObject_MoveWithOffset__SWIG_1(HandleRef self, float posX, float posY, float offsetX, float offsetY) { PathFindingObject(self).MoveWithOffset(posX, posY, offsetX, offsetY, 0); }
  /// <summary>
  /// Position targets: both point overloads pass usingShort as false, since they take no such
  /// argument.
  /// </summary>
  public static void PathFindingObject_Move__SWIG_0(HandleRef self, float posX, float posY, float radiusMin, float radiusMax, int remainingTime) { PathFindingObject(self).Move(posX, posY, radiusMin, radiusMax, false, remainingTime); }
  public static void PathFindingObject_Move__SWIG_1(HandleRef self, float posX, float posY, float radiusMin, float radiusMax) { PathFindingObject(self).Move(posX, posY, radiusMin, radiusMax, false, 0); }
  /// <summary>
  /// Obstacle targets: a missing usingShort becomes false and a missing remainingTime 0; the target
  /// handle is resolved as an ObstacleObject.
  /// </summary>
  public static void PathFindingObject_Move__SWIG_2(HandleRef self, HandleRef target, float radiusMin, float radiusMax, bool usingShort, int remainingTime) { PathFindingObject(self).Move(ObstacleObject(target), radiusMin, radiusMax, usingShort, remainingTime); }
  public static void PathFindingObject_Move__SWIG_3(HandleRef self, HandleRef target, float radiusMin, float radiusMax, bool usingShort) { PathFindingObject(self).Move(ObstacleObject(target), radiusMin, radiusMax, usingShort, 0); }
  public static void PathFindingObject_Move__SWIG_4(HandleRef self, HandleRef target, float radiusMin, float radiusMax) { PathFindingObject(self).Move(ObstacleObject(target), radiusMin, radiusMax, false, 0); }
  /// <summary>
  /// Path finding targets: the same defaults, with the target handle resolved as a
  /// PathFindingObject.
  /// </summary>
  public static void PathFindingObject_Move__SWIG_5(HandleRef self, HandleRef target, float radiusMin, float radiusMax, bool usingShort, int remainingTime) { PathFindingObject(self).Move(PathFindingObject(target), radiusMin, radiusMax, usingShort, remainingTime); }
  public static void PathFindingObject_Move__SWIG_6(HandleRef self, HandleRef target, float radiusMin, float radiusMax, bool usingShort) { PathFindingObject(self).Move(PathFindingObject(target), radiusMin, radiusMax, usingShort, 0); }
  public static void PathFindingObject_Move__SWIG_7(HandleRef self, HandleRef target, float radiusMin, float radiusMax) { PathFindingObject(self).Move(PathFindingObject(target), radiusMin, radiusMax, false, 0); }

  /// <summary>
  /// Jump, PathNow, PathCount, the long-path counters, Velocity, Angle and TimeAfterPathFinding are
  /// read and written directly; no setter here recomputes the path.
  /// </summary>
  public static bool PathFindingObject_Jump_get(HandleRef self) { return PathFindingObject(self).Jump; }
  public static void PathFindingObject_Jump_set(HandleRef self, bool value) { PathFindingObject(self).Jump = value; }
  public static int PathFindingObject_PathNow_get(HandleRef self) { return PathFindingObject(self).PathNow; }
  public static void PathFindingObject_PathNow_set(HandleRef self, int value) { PathFindingObject(self).PathNow = value; }
  public static int PathFindingObject_PathCount_get(HandleRef self) { return PathFindingObject(self).PathCount; }
  public static void PathFindingObject_PathCount_set(HandleRef self, int value) { PathFindingObject(self).PathCount = value; }
  public static bool PathFindingObject_IsShortPathPerfect_get(HandleRef self) { return PathFindingObject(self).IsShortPathPerfect; }
  public static void PathFindingObject_IsShortPathPerfect_set(HandleRef self, bool value) { PathFindingObject(self).IsShortPathPerfect = value; }
  public static int PathFindingObject_LongPathPointNow_get(HandleRef self) { return PathFindingObject(self).LongPathPointNow; }
  public static void PathFindingObject_LongPathPointNow_set(HandleRef self, int value) { PathFindingObject(self).LongPathPointNow = value; }
  public static int PathFindingObject_LongPathPointCount_get(HandleRef self) { return PathFindingObject(self).LongPathPointCount; }
  public static void PathFindingObject_LongPathPointCount_set(HandleRef self, int value) { PathFindingObject(self).LongPathPointCount = value; }
  public static float PathFindingObject_Velocity_get(HandleRef self) { return PathFindingObject(self).Velocity; }
  public static void PathFindingObject_Velocity_set(HandleRef self, float value) { PathFindingObject(self).Velocity = value; }
  public static float PathFindingObject_Angle_get(HandleRef self) { return PathFindingObject(self).Angle; }
  public static void PathFindingObject_Angle_set(HandleRef self, float value) { PathFindingObject(self).Angle = value; }
  public static int PathFindingObject_TimeAfterPathFinding_get(HandleRef self) { return PathFindingObject(self).TimeAfterPathFinding; }
  public static void PathFindingObject_TimeAfterPathFinding_set(HandleRef self, int value) { PathFindingObject(self).TimeAfterPathFinding = value; }
  /// <summary>
  /// Reads and writes IsLongPathExhausted on the object.
  /// </summary>
  public static bool PathFindingObject_isLongPathExhausted_get(HandleRef self) { return PathFindingObject(self).IsLongPathExhausted; }
  public static void PathFindingObject_isLongPathExhausted_set(HandleRef self, bool value) { PathFindingObject(self).IsLongPathExhausted = value; }
  public static bool PathFindingObject_GetThroughOthers(HandleRef self) { return PathFindingObject(self).ThroughOthers; }
  public static void PathFindingObject_SetThroughOthers(HandleRef self, bool value) { PathFindingObject(self).ThroughOthers = value; }
  /// <summary>
  /// Position lives on the path finding object itself, while Hit, the type values, team mask, group
  /// and radius below are read through its Circle.
  /// </summary>
  public static float PathFindingObject_GetPositionX(HandleRef self) { return PathFindingObject(self).X; }
  public static void PathFindingObject_SetPositionX(HandleRef self, float value) { PathFindingObject(self).X = value; }
  public static float PathFindingObject_GetPositionY(HandleRef self) { return PathFindingObject(self).Y; }
  public static void PathFindingObject_SetPositionY(HandleRef self, float value) { PathFindingObject(self).Y = value; }
  public static bool PathFindingObject_GetIsHit(HandleRef self) { return PathFindingObject(self).Circle.Hit; }
  public static void PathFindingObject_SetIsHit(HandleRef self, bool value) { PathFindingObject(self).Circle.Hit = value; }
  public static ushort PathFindingObject_GetTypeGroup(HandleRef self) { return PathFindingObject(self).Circle.TypeGroup; }
  public static void PathFindingObject_SetTypeGroup(HandleRef self, ushort value) { PathFindingObject(self).Circle.TypeGroup = value; }
  public static ushort PathFindingObject_GetTypeMask(HandleRef self) { return PathFindingObject(self).Circle.TypeMask; }
  public static void PathFindingObject_SetTypeMask(HandleRef self, ushort value) { PathFindingObject(self).Circle.TypeMask = value; }
  /// <summary>
  /// MyTeam is kept on the path finding object, not on its circle, unlike ObstacleObject_GetMyTeam
  /// which reads Circle.Team.
  /// </summary>
  public static int PathFindingObject_GetMyTeam(HandleRef self) { return PathFindingObject(self).MyTeam; }
  public static void PathFindingObject_SetMyTeam(HandleRef self, int value) { PathFindingObject(self).MyTeam = value; }
  /// <summary>
  /// TeamIndex is a separate field from MyTeam and is read and written on its own.
  /// </summary>
  public static int PathFindingObject_TeamIndex_get(HandleRef self) { return PathFindingObject(self).TeamIndex; }
  public static void PathFindingObject_TeamIndex_set(HandleRef self, int value) { PathFindingObject(self).TeamIndex = value; }
  public static int PathFindingObject_GetTeamMask(HandleRef self) { return PathFindingObject(self).Circle.TeamMask; }
  public static void PathFindingObject_SetTeamMask(HandleRef self, int value) { PathFindingObject(self).Circle.TeamMask = value; }
  public static uint PathFindingObject_GetGroup(HandleRef self) { return PathFindingObject(self).Circle.Group; }
  public static void PathFindingObject_SetGroup(HandleRef self, uint group) { PathFindingObject(self).Circle.Group = group; }
  /// <summary>
  /// The radius is the circle's, so it is the same value seen through the collision object passed
  /// as col.
  /// </summary>
  public static float PathFindingObject_GetRadius(HandleRef self) { return PathFindingObject(self).Circle.Radius; }
  public static void PathFindingObject_SetRadius(HandleRef self, float value) { PathFindingObject(self).Circle.Radius = value; }
  /// <summary>
  /// StayedGroup, a ushort, is read and written directly.
  /// </summary>
  public static ushort PathFindingObject_StayedGroup_get(HandleRef self) { return PathFindingObject(self).StayedGroup; }
  public static void PathFindingObject_StayedGroup_set(HandleRef self, ushort value) { PathFindingObject(self).StayedGroup = value; }
}

}
