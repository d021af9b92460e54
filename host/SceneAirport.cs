/*
 * Builds the home island and its airport under the world container, then the runway with one path
 * per direction. RunwayPath makes each path's points through PathPt, which names them from the
 * path's own point counter, and joins them with Segment, which names segments from the path's
 * segment counter. Island puts the single island, airport and runway into the container's and
 * airport's arrays, each replacing any earlier array.
 */
using UnityEngine;

// The island and its airport: one runway "36/18" (2 km north-south over the runway strip), paths in both directions
// (threshold, touchdown point, end, and an approach from 5 km out), aircraft and vehicle stands.
public static partial class Scene
{
	static void Island(WorldContainer container, Camera cam)
	{
		var island = Add<IslandGrid>("Island", container.transform);
		island.transform.localPosition = new Vector3(-2000f, 0f, 0f);
		island.UnlockId = "ISLAND";
		island.DefaultAirportUnlockId = "AIRPORT";
		island.ApproxTotalRadius = 6000f;
		island.MainCamera = cam;
		island.TerrainObjects = new[] { Add<MeshRenderer>("Terrain", island.transform).gameObject };
		island.TerrainObjects[0].GetComponent<MeshRenderer>().sharedMaterial = new Material();

		var ap = Add<Airport>("Airport", island.transform);
		// The airport sits 2000 m east in island space, which undoes the island's 2000 m westward
		// offset and puts it on the container's origin.
		ap.transform.localPosition = new Vector3(2000f, 0f, 0f);
		ap.NameAsIslandGrid = "Airport";
		ap.UnlockId = "AIRPORT";
		ap.LocAircraftStandsXZRotY = new[] { new Vector3(80f, -300f, 270f), new Vector3(80f, -250f, 270f) };
		ap.LocVehiclesStandsXZRotY = new Vector3(90f, -400f, 270f);
		island.GridObjects = new[] { new IslandGrid.GridObject { Params = "Airport", LODVersions = new[] { Obj("Buildings", ap.transform) } } };

		var rw = Add<Runway>("Runway", ap.transform);
		rw.transform.localPosition = new Vector3(0f, PathPoint.HeightFromGround, 0f);
		rw.MainName = "36";
		rw.BackName = "18";
		rw.HalfWidth = 22f;
		rw.MainDir = RunwayPath("MainDir", rw.transform, Vector3.forward);
		rw.BackDir = RunwayPath("BackDir", rw.transform, Vector3.back);
		ap.Runways = new[] { rw };
		container.Islands = new[] { island };
		container.Airports = new[] { ap };
	}

	static Path RunwayPath(string name, Transform runway, Vector3 dir)
	{
		var path = Add<Path>(name, runway);
		PathPoint first = PathPt(path, dir * -1000f, dir);
		// Distances are measured from the runway centre, so the threshold is at -1000 and the
		// touchdown point lies Runway.DistToTouchDownLoc past it.
		PathPoint touch = PathPt(path, dir * (Runway.DistToTouchDownLoc - 1000f), dir);
		// The approach point faces down a slope of 300 m over 4310 m along the runway direction.
		PathPoint approach = PathPt(path, dir * -5000f + Vector3.up * 300f, dir * 4310f - Vector3.up * 300f);
		Segment(first, touch);
		Segment(touch, PathPt(path, dir * 1000f, dir));
		Segment(approach, touch);
		path.FirstPoint = first;
		return path;
	}

	static PathPoint PathPt(Path path, Vector3 local, Vector3 forward)
	{
		var p = Add<PathPoint>("Point" + path.NumPoints++, path.transform);
		p.transform.localPosition = local;
		p.transform.rotation = Quaternion.LookRotation(forward);
		p.Path = path;
		return p;
	}

	static void Segment(PathPoint start, PathPoint end)
	{
		var s = Add<PathSegment>("Seg" + start.Path.NextSegmentId++, start.Path.transform);
		s.PointStart = start;
		s.PointEnd = end;
		start.AddSegment(s, false);
		end.AddSegment(s, true);
	}
}
