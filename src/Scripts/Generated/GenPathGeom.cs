using UnityEngine;

public static class GenPathGeom
{
	#region PROPS
	public const int NumDivs = 24;
	public const float RotAngle = 360f / NumDivs;

	public const float MaxSlopeUp = 0.45f;
	public const float MaxSlopeDown = 0.55f;

	public const float SlopeChangeUp = 0.2f;
	public const float SlopeChangeDown = 0.25f;

	public const float MinDist = 100f;
	#endregion // PROPS

	#region GLOBALS
	private const int NumPointsForStartSlope = 10;

	public static ArrayR<GenPointGeom> Points = new ArrayR<GenPointGeom>(0, 64);
	#endregion // GLOBALS

	#region HELPERS
	public static float GetStandardLength(int arc0Min1Ends2, float radius)
	{
		float fullLength = Mathf.PI / 12f * radius;

		if (arc0Min1Ends2 == 0)
		{
			return fullLength;
		}
		else if (arc0Min1Ends2 == 1)
		{
			return fullLength * 0.7f;
		}
		else
		{
			return fullLength * 0.26f;
		}
	}
	#endregion // HELPERS

	#region PATH CREATORS
	public static ArrayR<GenPointGeom> CreateTurnPath(Vector3 startPos, Vector3 startDir,
		float endAltitude, Vector3 endDir, float radius, float distPrep, float distTotal, float slopeCoef)
	{
		Points.ClearCount();

		// create first point
		GenPointGeom pg0 = new GenPointGeom(startPos, startDir, 0f, false);
		Points.Add(pg0);

		bool infinite = distTotal == float.MaxValue;

		// create second point in front of agent
		float stdLength = GetStandardLength(0, radius);
		distPrep = Mathf.Max(distPrep, MinDist);
		pg0 = new GenPointGeom(pg0.P + pg0.V * distPrep, pg0.V);
		Points.Add(pg0);

		distTotal -= distPrep;

		int firstCurvedPos = Points.Count;

		// rotate until vector reaches target direction (or close to it)
		Vector3 flatEndDir = Useful.GetPlanarVector(endDir);
		Vector3 farPos = startPos + flatEndDir * 20000;
		float curveSide = -Mathf.Sign(pg0.CrossWithSidePoint(farPos));
		Vector3 startSidePos = pg0.GetSidePos(curveSide * radius);

		TurnToward(startSidePos, curveSide, farPos, radius);

		// straighten out path to fit points at standard length
		int curvLeftIdx = Points.Count - 1;
		pg0 = Points.LastElement;

		distTotal -= (curvLeftIdx - firstCurvedPos) * stdLength;

		// continue straight at end to final position
		do
		{
			pg0 = new GenPointGeom(pg0.P + flatEndDir * stdLength, flatEndDir);
			Points.Add(pg0);
			distTotal -= stdLength;
		} while (Points.Count < NumPointsForStartSlope && distTotal > 0f);

		// smoothen edge line
		SmoothAt(curvLeftIdx, MaxSlopeUp);
		SmoothAt(curvLeftIdx - 1, 0.85f);

		// compute distances
		ComputeDistances();

		// compute altitudes
		float edgeLength = 0;
		ComputeAltitudes(startDir, endAltitude,
			edgeLength, slopeCoef, firstCurvedPos);

		if (distTotal > 0)
		{
			float lastLengthForDist = (infinite ? 5000f : distTotal);
			GenPointGeom pgF = new GenPointGeom(Points.LastElement.P + flatEndDir * lastLengthForDist, flatEndDir, 0f, false);
			EnsureNotTooClose(pgF, GetStandardLength(1, radius), true);
		}

		return Points;
	}

	public static ArrayR<GenPointGeom> CreateSpiralPath(Vector3 startPos, Vector3 startDir,
		float endAltitude, float side, float radius, float distPrep, float slopeCoef)
	{
		Points.ClearCount();

		GenPointGeom pg0, pg1;

		// create first point
		pg0 = new GenPointGeom(startPos, startDir, 0f, false);
		Points.Add(pg0);

		// detect the sign of side
		float distRelSide = side;
		side = Mathf.Sign(side);
		distRelSide *= side;

		// create target point
		if (distRelSide <= 0.5f)
		{
			// position is 0.5 to inf speed
			float angle = Mathf.Lerp(45f, 135f, distRelSide * 2f);
			pg1 = new GenPointGeom(pg0.P + (Useful.RotateVectorInPlane(pg0.V, side * angle) * radius * 2f), pg0.V);
		}
		else
		{
			pg1 = new GenPointGeom(pg0.P, pg0.V);
		}

		// create second point in front of agent
		distPrep = Mathf.Max(distPrep, MinDist);
		pg0 = new GenPointGeom(pg0.P + pg0.V * distPrep, pg0.V);
		Points.Add(pg0);

		int firstCurvedPos = Points.Count;
		Vector3 startSidePos = pg0.GetSidePos(side * radius);
		Vector3 endSidePos = pg1.GetSidePos(side * radius);

		// get the circle to turn to the dangerZone circle
		TurnFromTo(startSidePos, side, endSidePos, side, radius);

		if (distRelSide > 0.9f)
		{
			// turn targetted agents that are below the distance 1
			pg0 = Points.LastElement;
			Vector3 dirTar = pg0.P - endSidePos;
			float invMagn = 1f / dirTar.magnitude;

			dirTar = Useful.RotateVectorInPlane(dirTar,
				 side * Mathf.Acos(Mathf.Clamp01(radius * invMagn)) * Mathf.Rad2Deg)
						 * invMagn;

			GenPointGeom pgC = new GenPointGeom(endSidePos + dirTar * radius, dirTar, side, false);
			Points.Add(pgC);

			// get the circle around the agent
			TurnFromTo(endSidePos, side, pg1.P, radius);

			// try to extend the path in direction of the agent
			EnsureNotTooClose(pg1, GetStandardLength(1, radius), true);
		}

		// compute distances
		ComputeDistances();

		// compute altitudes
		float edgeLength = side * radius;
		ComputeAltitudes(startDir, endAltitude, edgeLength, slopeCoef, firstCurvedPos, 0, distRelSide > 0.9f, distRelSide <= 0.9f);

		return Points;
	}

	public static ArrayR<GenPointGeom> CreateGoToPath(Vector3 startPos, Vector3 startDir,
		Vector3 endPos, Vector3 endDir, float radius, float distPrep, float slopeCoef, bool append = false)
	{
		int startIdx;
		GenPointGeom pg0;

		if (!append || Points.Count == 0)
		{
			Points.ClearCount();

			// create first point
			startIdx = 0;
			pg0 = new GenPointGeom(startPos, startDir, 0f, false);
			Points.Add(pg0);
		}
		else
		{
			// use start point of last path
			startIdx = Points.Count - 1;
			pg0 = Points.LastElement;
			pg0.P.y = startPos.y;
		}

		GenPointGeom pg1 = new GenPointGeom(endPos, endDir, 0f, false);
		pg1.P.y = startPos.y;

		int curveDirPointsToStart = 0;
		float curveDirSign, endSideSign, sidePosDot, crossPointDot;

		// initial values
		float rad2 = radius * radius;
		float side2 = rad2 * 1.21f;
		float stdLength = GetStandardLength(0, radius);
		float stdLengthTurn = GetStandardLength(1, radius);

		// distant start point at least distPrep away
		distPrep = Mathf.Max(distPrep, MinDist);
		pg0 = new GenPointGeom(pg0.P + pg0.V * distPrep, pg0.V);
		Points.Add(pg0);

		// path curvature starts off only after enough length is traveled from start
		while ((pg0.P - pg1.P).sqrMagnitude < 10000f) // < 100m
		{
			pg0 = new GenPointGeom(pg0.P + pg0.V * stdLength, pg0.V);
			Points.Add(pg0);
		}

		// position of the first clock-wise and counter-clock-wise arc from pg0
		int firstCurvedPos = Points.Count;
		Vector3 sideLeftPos = pg0.GetSidePos(-radius);
		Vector3 sideRightPos = pg0.GetSidePos(radius);

		// if endDir is zero, use simpler path from original mechanic without S turn at start
		if (endDir != Vector3.zero)
		{
			// at start of path, there is a slight deviation to
			// get tangentially closer to ending position
			Vector3 sideLeftEndPos = pg1.GetSidePos(-radius);
			Vector3 sideRightEndPos = pg1.GetSidePos(radius);

			Vector3 deviLeftPos = sideLeftEndPos + radius * Useful.RotateVectorInPlane90(sideLeftEndPos - pg0.P, 1f).normalized;
			Vector3 deviRightPos = sideRightEndPos + radius * Useful.RotateVectorInPlane90(sideRightEndPos - pg0.P, -1f).normalized;

			float devLeftDot = Mathf.Min((sideLeftPos - deviLeftPos).sqrMagnitude, (sideLeftPos - deviRightPos).sqrMagnitude);
			float devRightDot = Mathf.Min((sideRightPos - deviLeftPos).sqrMagnitude, (sideRightPos - deviRightPos).sqrMagnitude);

			if (devLeftDot < devRightDot)
			{
				sidePosDot = (sideLeftPos - pg1.P).sqrMagnitude;
				crossPointDot = (sideRightPos - pg1.P).sqrMagnitude;

				if (sidePosDot < side2)
				{
					curveDirSign = 1;
				}
				else
				{
					curveDirSign = -1;
				}
			}
			else
			{
				sidePosDot = (sideLeftPos - pg1.P).sqrMagnitude;
				crossPointDot = (sideRightPos - pg1.P).sqrMagnitude;

				if (crossPointDot < side2)
				{
					curveDirSign = -1;
				}
				else
				{
					curveDirSign = 1;
				}
			}

			Vector3 selectedSidePos = curveDirSign < 0 ? sideLeftPos : sideRightPos;

			Vector3 deviPos;
			if ((pg0.P - pg1.P).sqrMagnitude > rad2 * 16)
			{
				deviPos = selectedSidePos + radius * Useful.RotateVectorInPlane90(selectedSidePos - pg1.P, curveDirSign).normalized;
			}
			else
			{
				deviPos = selectedSidePos;
			}

			devLeftDot = (sideLeftEndPos - deviPos).sqrMagnitude;
			devRightDot = (sideRightEndPos - deviPos).sqrMagnitude;

			Vector3 deviation;
			if (devLeftDot < devRightDot)
			{
				if (curveDirSign == -1 || (sideLeftEndPos - selectedSidePos).sqrMagnitude > side2 * 4)
				{
					endSideSign = -1;
					deviation = sideLeftEndPos;
				}
				else
				{
					endSideSign = 1;
					deviation = sideRightEndPos;
				}
			}
			else
			{
				if (curveDirSign == 1 || (sideRightEndPos - selectedSidePos).sqrMagnitude > side2 * 4)
				{
					endSideSign = 1;
					deviation = sideRightEndPos;
				}
				else
				{
					endSideSign = -1;
					deviation = sideLeftEndPos;
				}
			}

			// create path segments
			TurnFromTo(selectedSidePos, curveDirSign, deviation, endSideSign, radius);
			curveDirPointsToStart = Points.Count - 1;

			// create a last part of the path to reach the end (using points)
			pg0 = Points.LastElement;
			Vector3 dirToEnd = pg1.P - pg0.P;
			float invDirToEnd = Mathf.Max(0.01f, dirToEnd.magnitude);

			if (Vector3.Dot(pg0.V, pg1.V) > 0.94f && Vector3.Dot(pg0.V, dirToEnd / invDirToEnd) > 0.94f)
			{
				EnsureNotTooCloseAndSubdivide(pg1, stdLengthTurn, stdLength, NumPointsForStartSlope + startIdx, invDirToEnd);
			}
			else
			{
				Vector3 dirB = pg0.P - deviation;
				invDirToEnd = 1f / dirB.magnitude;
				dirB = Useful.RotateVectorInPlane(dirB, endSideSign * Mathf.Acos(Mathf.Clamp01(radius * invDirToEnd)) * Mathf.Rad2Deg) * invDirToEnd;

				GenPointGeom pgC = new GenPointGeom(deviation + dirB * radius, dirB, endSideSign, false);
				EnsureNotTooCloseAndSubdivide(pgC, stdLengthTurn, stdLength, NumPointsForStartSlope + startIdx, -1f);

				// get the middle part of the path
				TurnFromTo(deviation, endSideSign, pg1.P, radius);

				// try to extend the path in direction of the agent
				EnsureNotTooClose(pg1, stdLengthTurn);
			}
		}
		else
		{

			sidePosDot = (sideLeftPos - pg1.P).sqrMagnitude;
			crossPointDot = (sideRightPos - pg1.P).sqrMagnitude;

			// select the initial path, left or right, pass distance is calculated from radius
			if (sidePosDot < crossPointDot)
			{
				if (sidePosDot <= side2)
				{
					curveDirSign = 1;
				}
				else
				{
					curveDirSign = -1;
				}
			}
			else if (crossPointDot <= side2)
			{
				curveDirSign = -1;
			}
			else // curveDirSign == 1
			{
				curveDirSign = 1;
			}

			Vector3 selectedSidePos = curveDirSign < 0 ? sideLeftPos : sideRightPos;

			// create path segments
			TurnToward(selectedSidePos, curveDirSign, pg1.P, radius);
			curveDirPointsToStart = Points.Count - 1;

			// compute the path segment end
			pg0 = Points.LastElement;

			// create a last part of the path to reach the end (using points)
			EnsureNotTooCloseAndSubdivide(pg1, stdLengthTurn, stdLength, NumPointsForStartSlope + startIdx);
			pg1.V = (pg1.P - pg0.P).normalized;

			endSideSign = curveDirSign;
		}

		// smoothen vector on path curve start
		SmoothAt(curveDirPointsToStart, MaxSlopeUp);
		SmoothAt(curveDirPointsToStart - 1, 0.85f);

		// compute distances
		ComputeDistances(startIdx);

		// compute altitudes
		ComputeAltitudes(startDir, endPos.y,
			endSideSign * radius, slopeCoef, firstCurvedPos, startIdx, true, false);

		return Points;
	}

	private static void TurnFromTo(Vector3 fromCenter, float fromSide,
		Vector3 toCenter, float toSide, float radius)
	{
		// start turning around
		GenPointGeom pg0 = Points.LastElement;

		float firstRadius = fromSide * radius; // position of the center of the first orbit
		float t1LeftTarget = -firstRadius * toSide; // cross target, orbit needs to go over this value

		float prevCross = pg0.CrossWithSidePoint(toCenter) * fromSide * 1.01f;
		float currCross;

		int cnt = 0;

		do
		{
			// rotate
			pg0 = pg0.GetRotatedPointGeom(RotAngle, firstRadius, fromCenter);

			// left side
			currCross = pg0.CrossWithSidePoint(toCenter) * fromSide;

			if (currCross >= t1LeftTarget && prevCross <= t1LeftTarget && pg0.DotWithSidePoint(toCenter) >= 0)
			{
				break;
			}

			prevCross = currCross;

			Points.Add(pg0);

			cnt++;

		} while (cnt < NumDivs);
	}

	private static void TurnFromTo(Vector3 fromCenter, float fromSide,
		Vector3 toPos, float radius)
	{
		// start turning around
		GenPointGeom pg0 = Points.LastElement;

		float firstRadius = fromSide * radius; // position of the center of the first orbit

		float prevInside = pg0.DotWithSidePoint(toPos);
		float currInside;

		int cnt = 0;

		do
		{
			// rotate
			pg0 = pg0.GetRotatedPointGeom(RotAngle, firstRadius, fromCenter);

			// left side
			currInside = pg0.DotWithSidePoint(toPos);
			if (currInside <= 0 && prevInside >= 0)
			{
				break;
			}

			prevInside = currInside;

			Points.Add(pg0);

			cnt++;

		} while (cnt < NumDivs);
	}

	private static void TurnToward(Vector3 fromCenter, float fromSide, Vector3 toPos, float radius)
	{
		// start turning around
		GenPointGeom pg0 = Points.LastElement;

		float firstRadius = fromSide * radius; // position of the center of the first orbit

		int cnt = 0;

		do
		{
			// rotate
			pg0 = pg0.GetRotatedPointGeom(RotAngle, firstRadius, fromCenter);

			if (pg0.DotWithSidePoint(toPos) > 0)
			{
				if (pg0.CrossWithSidePoint(toPos) * fromSide >= 0)
				{
					break;
				}
			}

			Points.Add(pg0);

			cnt++;

		} while (cnt < NumDivs);
	}

	private static bool EnsureNotTooClose(GenPointGeom pgNew, float minDistPoints, bool canAdd = true)
	{
		if (Vector3.Distance(Points.LastElement.P, pgNew.P) < minDistPoints)
		{
			if (canAdd)
			{
				Points.LastElement = pgNew;
			}

			return false;
		}

		if (canAdd)
		{
			Points.Add(pgNew);
		}

		return true;
	}

	private static void EnsureNotTooCloseAndSubdivide(
		GenPointGeom pgNew, float minDistPoints, float stdDistPoints, int minNumPointsSubdivide, float dirLength = -1)
	{
		// check if close to the last point, if it is, replace it
		GenPointGeom prev = Points.LastElement;

		Vector3 dir = pgNew.P - prev.P;
		if (dirLength < 0f)
		{
			dirLength = dir.magnitude;
		}

		if (dirLength > minDistPoints)
		{
			// subdivide until the minimum number of points is reached
			if (Points.Count < minNumPointsSubdivide && dirLength > stdDistPoints + minDistPoints)
			{
				dir /= dirLength;

				do
				{
					prev = new GenPointGeom(prev.P + dir * stdDistPoints, dir);
					Points.Add(prev);

					dirLength -= stdDistPoints;

				} while (Points.Count < minNumPointsSubdivide && dirLength > stdDistPoints + minDistPoints);
			}

			Points.Add(pgNew);
		}
		else
		{
			Points.LastElement = pgNew;
		}
	}
	#endregion // PATHS

	#region COMPUTES
	private static void SmoothAt(int idx, float f = 0.45f)
	{
		if (idx <= 0 || idx >= Points.Count - 1)
		{
			return;
		}

		GenPointGeom pCur = Points[idx];
		GenPointGeom pPrev = Points[idx - 1];
		GenPointGeom pNext = Points[idx + 1];

		pCur.V = (pNext.P - pPrev.P).normalized;

		float dotV = Vector3.Dot(pCur.P - pPrev.P, pCur.V);
		pCur.P = pCur.P * f + (pPrev.P + pCur.V * dotV) * (1 - f);
	}

	private static void ComputeDistances(int startIdx = 0)
	{
		for (int i = startIdx + 1; i < Points.Count; i++)
		{
			Points[i - 1].ComputeDistToNext(Points[i]);
		}
	}

	private static void ComputeAltitudes(Vector3 startDir, float endAltitude, float turnParam,
		float slopeCoef, int numPrepPoints, int startIdx = 0, bool canAddPoints = true, bool stopWhenAltitudeReached = false)
	{
		if (Points.Count - startIdx < 2)
		{
			return;
		}

		bool levelAtEnd;
		bool upOrDown = true;

		float curSlope = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
		float firstAlt = Points[startIdx].P.y;
		float iniAlt = firstAlt;

		float slopeSign = (Mathf.Approximately(endAltitude - iniAlt, 0f) ? -Mathf.Sign(curSlope) : Mathf.Sign(endAltitude - iniAlt));

		float altLeft = slopeSign * (endAltitude - iniAlt);

		if (slopeCoef < 0)
		{
			slopeCoef *= -1;
			levelAtEnd = false;
		}
		else
		{
			levelAtEnd = false;
		}

		float limSlope = slopeCoef * (slopeSign >= 0 ? MaxSlopeUp : MaxSlopeDown);
		float incSlope = slopeSign * slopeCoef * (slopeSign >= 0 ? SlopeChangeUp : SlopeChangeDown);

		// iterate forward over path points
		int idx = startIdx + 1;
		while (true)
		{
			if (upOrDown)
			{
				// change slope up and down a little
				if (idx >= numPrepPoints)
				{
					curSlope = Mathf.Clamp(curSlope + incSlope, -limSlope, limSlope);
				}

				// compute new altitude and decrease left altitude
				float heightRise = Points[idx - 1].HDistNext * curSlope;
				altLeft -= heightRise * slopeSign;
				iniAlt += heightRise;

				// goes to flat or away from this point (negative)
				if (altLeft <= 0)
				{
					// end of the altitude progression
					if (stopWhenAltitudeReached)
					{
						// remove remaining points
						Points.RemLast(Points.Count - idx - 1);

						// modify last element to have final slope
						Points[idx].ModifyAltitude(endAltitude);
						return;
					}
					else if (!levelAtEnd)
					{
						// flatten the slope
						iniAlt = endAltitude;
						upOrDown = false;
					}
				}
			}

			// apply altitude to point
			Points[idx].ModifyAltitude(iniAlt);

			idx++;
			if (idx >= Points.Count)
			{
				// path still misses altitude change, add more points
				if (altLeft > 0f && canAddPoints)
				{
					GenPointGeom pgLast = Points.LastElement;

					// edge case: turn a lil
					if (turnParam != 0f)
					{
						Vector3 cnt = pgLast.GetSidePos(turnParam);
						for (int i = 0; i < NumDivs; i++)
						{
							pgLast = pgLast.GetRotatedPointGeom(RotAngle, turnParam, cnt);
							Points.Add(pgLast);
						}

						ComputeDistances(idx - 1);
					}
					else
					{
						float newDistNext = Mathf.Max((altLeft - MinDist * limSlope * 0.5f) / (curSlope * slopeSign), MinDist);
						pgLast.HDistNext = newDistNext;

						Vector3 dirLast = pgLast.V;
						Vector3 posLast = pgLast.P + dirLast * newDistNext;

						pgLast = new GenPointGeom(posLast, dirLast);
						pgLast.HDistNext = MinDist;
						Points.Add(pgLast);

						Vector3 posLastB = posLast + dirLast * MinDist;
						pgLast = new GenPointGeom(posLastB, dirLast);
						Points.Add(pgLast);
					}
				}
				else
				{
					break;
				}
			}
		}

		// level if altLeft is negative
		if (levelAtEnd && altLeft < 0)
		{
			// compute negative delta
			altLeft = Points.LastElement.P.y - firstAlt;
			slopeSign = Mathf.Sign(altLeft);
			float altLeftRatio = Mathf.Approximately(altLeft, 0f) ? 0f : (endAltitude - firstAlt) / altLeft;

			// change heights in reverse way
			for (int i = Points.Count - 1; i > numPrepPoints; i--)
			{
				float delHeight = Points[i].P.y - firstAlt;
				if (Mathf.Sign(delHeight) == slopeSign)
				{
					Points[i].ModifyAltitude(firstAlt + delHeight * altLeftRatio);
				}
				else
				{
					// not all points are in the 
					// bezier curve, so do not level those
					break;
				}
			}
		}
	}

	public static float ComputeDistToFlat(Vector3 startDir, float radius, float slopeCoef)
	{
		float dist = 0f;
		float stdLength = GetStandardLength(0, radius);

		float curSlope = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
		float slopeSign = -Mathf.Sign(curSlope);

		float limSlope = slopeCoef * (slopeSign >= 0 ? MaxSlopeUp : MaxSlopeDown);
		float incSlope = slopeSign * slopeCoef * (slopeSign >= 0 ? SlopeChangeUp : SlopeChangeDown);

		// change the slope step by step until its sign flips
		int safeIter = 100;
		while (Mathf.Sign(curSlope) != slopeSign)
		{
			curSlope = Mathf.Clamp(curSlope + incSlope, -limSlope, limSlope);
			dist += stdLength;

			safeIter--;
			if (safeIter < 0)
			{
				Debug.LogError("Infinite loop when computing distance to flat");
				break;
			}
		}

		return (dist + dist) * slopeSign;
	}
	#endregion // COMPUTES

	#region ORBIT EXPERIMENT CODE
	public static ArrayR<GenPointGeom> CreateOrbitEx(Vector3 startPos, Vector3 startDir,
		Vector3 center, float radiusIn, float radiusOut, out int indexLoopBack)
	{

		float side2 = GetStandardLength(0, radiusIn);

		int safeIter = 500;
		Points.ClearCount();

		// internal radius
		GenPointGeom pgO = new GenPointGeom(startPos, startDir);
		pgO.P.y = center.y;
		Points.Add(pgO);
		float dotV = pgO.DotWithSidePoint(center);
		float prevDot = dotV;
		float cross = pgO.CrossWithSidePoint(center);

		// if outside slide out first
		if (dotV > 0 && cross > 0)
		{
			Vector3 firstRadius1 = pgO.GetSidePos(radiusOut);
			do
			{
				// rotate
				pgO = pgO.GetRotatedPointGeom(RotAngle, radiusOut, firstRadius1);
				dotV = pgO.DotWithSidePoint(center);

				// left side
				if (dotV <= 0)
				{
					float scaleSoThisPointIsNullDot = pgO.ScaleBack(Points.LastElement, prevDot, center);
					if (scaleSoThisPointIsNullDot < side2)
					{
						Points.LastElement = pgO;
					}
					else
					{
						Points.Add(pgO);
					}

					dotV = 0;
				}
				else
				{
					Points.Add(pgO);
				}

				prevDot = dotV;

				if (--safeIter < 0)
				{
					Debug.LogError("Infinite loop when generating orbit path!");
					break;
				}
			} while (dotV > 0);

			cross = pgO.CrossWithSidePoint(center);
		}

		// add orbit point in orbital direction
		Vector3 firstRadius = pgO.GetSidePos(-radiusIn);

		while (cross < radiusIn || dotV < 0 && prevDot < 0)
		{
			prevDot = dotV;

			// rotate
			pgO = pgO.GetRotatedPointGeom(RotAngle, -radiusIn, firstRadius);
			Points.Add(pgO);

			dotV = pgO.DotWithSidePoint(center);
			cross = pgO.CrossWithSidePoint(center);

			if (--safeIter < 0)
			{
				Debug.LogError("Infinite loop when generating orbit path!");
				break;
			}
		}

		// manually track inside until the inner radius is reached
		float trackStep = 0.96f;
		Vector3 dir0 = center - pgO.P;
		cross = dir0.magnitude;
		dir0 /= cross;

		while (cross > radiusIn)
		{
			dir0 = Useful.RotateVectorInPlane(dir0, -RotAngle);
			cross *= trackStep;
			if (cross < radiusIn) cross = radiusIn;

			Vector3 posEnd = center - dir0 * cross;
			Vector3 posDelta = (posEnd - pgO.P).normalized;
			Vector3 dirRef = Vector3.Reflect(-pgO.V, posDelta);
			dirRef = (posDelta * SlopeChangeUp + dirRef * 0.8f).normalized;

			pgO = new GenPointGeom(posEnd, dirRef);
			Points.Add(pgO);

			if (trackStep > 0.92f)
			{
				trackStep -= 0.01f;
			}

			if (--safeIter < 0)
			{
				Debug.LogError("Infinite loop when generating orbit path!");
				break;
			}
		}

		indexLoopBack = Points.Count - 1;

		// spin around that pos, at inner radius distance with dir pointing inside
		Vector3 dirBack = (center - pgO.P).normalized;

		// NumDiv - 1 so it is as if we are connecting with the first point of the orbit
		for (int i = 1; i < NumDivs; i++)
		{
			dirBack = Useful.RotateVectorInPlane(dirBack, -RotAngle);
			pgO = new GenPointGeom(center - dirBack * radiusIn, dirBack, 1, true);
			Points.Add(pgO);
		}

		return Points;
	}
	#endregion // ORBIT EXPERIMENT CODE
}
