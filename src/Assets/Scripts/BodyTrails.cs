using UnityEngine;
using System.Collections;

/// <summary>
/// Draws fading ribbon trails for six body parts. Each trail is a list of sections, each a
/// start/end point pair, kept oldest first. A quad strip is drawn between each pair of neighbouring
/// sections.
/// </summary>
public class BodyTrails : MonoBehaviour {
	
		public Material mat;
		public int maxMotionTrails = 10; //Max Trails to copy
		public float lifetime = 0.5f; //Max Time to live
	    public Color[] colors; //Colours
		public float minDist = 0.8f; //Minimium distance end to end before we record a new trail
	
		//"Start" Transform for each trail
		//"End" Transform for each trail
		//Last Position the Trail was updated at
		//Last time the trail has been updated at
		//Amount of motion trails in the array
		//Array of Motion Trails
		private int[] startPosIDX;
		private int[] endPosIDX;
		private Vector3[] lastAddedPos;
		private float[] lastTime;
		private int[] trailCount;
		/// <summary>
		/// Indexed by BODYTRAILS. Each inner array has maxMotionTrails slots, and only the first
		/// trailCount entries are live.
		/// </summary>
		private motionTrailSection[][] bodyTrail;
		private struct motionTrailSection	{
			public float ElapsedTime;
			public Vector3 start;
			public Vector3 end;
			public float startAlpha;
		}
		
		//list of trails to animate
		string[] bodyTrailNames = {
									"R_eartrail_", "L_eartrail_", 
									"R_armtrail_", "L_armtrail_", 
									"R_foottrail_", "L_foottrail_"};
		/// <summary>
		/// The order must match bodyTrailNames and the arrays sized 6 in Start. Ears come first
		/// because ear-only mode tests i &gt; EARLEFT.
		/// </summary>
		private enum BODYTRAILS {EARRIGHT, EARLEFT,
			ARMRIGHT, ARMLEFT, FOOTRIGHT, FOOTLEFT, MAXBODYTRAILS}
		
		//CAPTURE KWAS NODE INFO
		private KWASAnimate kwas;
		private bool trailsOn = false;
		/// <summary>
		/// The two modes exclude each other: setting either one clears the other.
		/// </summary>
		public void setTrailsOn(bool inBool) {
			trailsOn = inBool;
			earOnlytrailsOn = false;
		}
		
		private bool earOnlytrailsOn = false;
		public void setEarOnlyTrailsOn(bool inBool) {
			earOnlytrailsOn = inBool;
			trailsOn = false;
		}
			
		//TESSELATION OF CATMULL-ROM SPLINE
	    float curveTessel = 0.05f;
		
		/// <summary>
		/// At t = 0 this returns p1 and at t = 1 it returns p2, so neighbouring segments meet at
		/// the stored points. p0 and p3 only shape the tangents.
		/// </summary>
		void CatmullRomCalc(out Vector3 Out, float t, 
	                             Vector3 p0, Vector3 p1, 
	                             Vector3 p2, Vector3 p3)
	    {
	        float t2 = t * t;
	        float t3 = t2 * t;
	        Out.x = 0.5f * ((2.0f * p1.x) +
	                            (-p0.x + p2.x) * t +
	                            (2.0f * p0.x - 5.0f * p1.x + 4.0f * p2.x - p3.x) * t2 +
	                            (-p0.x + 3.0f * p1.x - 3.0f * p2.x + p3.x) * t3);
	        Out.y = 0.5f * ((2.0f * p1.y) +
	                            (-p0.y + p2.y) * t +
	                            (2.0f * p0.y - 5.0f * p1.y + 4.0f * p2.y - p3.y) * t2 +
	                            (-p0.y + 3.0f * p1.y - 3.0f * p2.y + p3.y) * t3);
	        Out.z = 0.5f * ((2.0f * p1.z) +
	                            (-p0.z + p2.z) * t +
	                            (2.0f * p0.z - 5.0f * p1.z + 4.0f * p2.z - p3.z) * t2 +
	                            (-p0.z + 3.0f * p1.z - 3.0f * p2.z + p3.z) * t3);
	    }
		
		float interpolate(float from, float to, float factor) {
			return from + factor * (to - from);
		}
	
		void Start() {

			//CONFIGURE THE ARRAYS
			startPosIDX = new int[6];
			endPosIDX = new int[6];
			lastAddedPos = new Vector3[6];
			lastTime = new float[6];
			trailCount = new int[6];
			bodyTrail = new motionTrailSection[6][];
			
			//INIT THE CONTROL VARIABLES FOR EACH BODY PIECE
			for (int i = 0; i < 6; i++) {
				lastTime[i] = Time.time;
				trailCount[i] = 0;
				lastAddedPos[i] = Vector3.zero;
				// Slots are sized from maxMotionTrails here, while the count checks in updateTrail
				// and addTrail read it live, so it must not be raised after Start.
				bodyTrail[i] = new motionTrailSection[maxMotionTrails];
			}
			
			//CAPTURE THE KWAS MARKER INDICES
			kwas = (KWASAnimate)GetComponent(typeof(KWASAnimate));
			
			// Marker names are the prefix plus "start" or "end", e.g. "R_eartrail_start". A
			// negative index means the marker is missing, and that body part is then never
			// updated.
			for (int i=0; i<6; i++) {
				string s;
				s = bodyTrailNames[i];
				s += "start";
				startPosIDX[i] = kwas.getNodeIdx(s);
				if (startPosIDX[i] < 0) {
					Debug.LogWarning("Missing " + s + " marker");
				}
				
				s = bodyTrailNames[i];
				s += "end";
				endPosIDX[i] = kwas.getNodeIdx(s);
				if (endPosIDX[i] < 0) {
					Debug.LogWarning("Missing " + s + " marker");
				}
			}
			
			//START UPDATE COROUTINE
			StartCoroutine(updateBodyTrails());
		}
		
		//UPDATE COROUTINE
		IEnumerator updateBodyTrails() {
			Vector3[] trailStart = new Vector3[1];
			Vector3[] trailEnd = new Vector3[1];
			Quaternion[] trailRotate = new Quaternion[1];
			while (Application.isPlaying) {
				
				//WAIT UNTIL WE SHOULD REFRESH THE TRAIL AGAIN
				yield return new WaitForSeconds(0.010f);
				
				// In ear-only mode this is overridden per part below: ears add sections and the
				// rest do not.
				bool addMoreTrails = trailsOn;				
				
				//UPDATE/RENDER THE TRAILS FOR LEFT & RIGHT HANDS&FEET 
				for (int i=0; i < (int)BODYTRAILS.MAXBODYTRAILS; i++) {
					
					if (earOnlytrailsOn && i>(int)BODYTRAILS.EARLEFT) {
						addMoreTrails = false;
					}
					else if(earOnlytrailsOn) {
						addMoreTrails = true;
					}
					
					//KEEP UPDATING EVEN IF OFF, JUST AS LONG AS THERE ARE TRAILS
					if (trailCount[i] == 0 && 
						!renderer.enabled && 
						!trailsOn &&
						!earOnlytrailsOn) {
						// A trail that is switched off keeps ageing until it is empty, so it fades
						// out instead of vanishing.
						continue;
					}
					
					if (startPosIDX[i] >= 0 && endPosIDX[i] >= 0) {
						
						//GET THE POSITIONS FOR THIS MARKER
						kwas.getDorberaNodeInfo(startPosIDX[i], trailStart, trailRotate);
						kwas.getDorberaNodeInfo(endPosIDX[i], trailEnd, trailRotate);
						// Points are stored in world space, so sections already laid down stay put
						// as the object moves.
						updateTrail(i, transform.TransformPoint(trailStart[0]), transform.TransformPoint(trailEnd[0]), addMoreTrails);
					}
				}
			}	
		}
		
		//MOTION TRAIL RENDERER
		[RenderBeforeQueues(4000)]
		void OnRenderObject(int queueIndex) {
			
			if (!renderer.enabled) {
				return;
			}

			for (int i = 0; i < (int)BODYTRAILS.MAXBODYTRAILS; i++) {
			
				//SKIP BLANK TRAILS
				if (earOnlytrailsOn && i>(int)BODYTRAILS.EARLEFT && trailCount[i]==0) {
					// In ear-only mode the first empty non-ear trail ends the loop, so later
					// trails are not drawn that frame.
					break;
				}
				if (trailCount[i] == 0) {
					continue;
				}
				
				//RENDER ALL THE TRAILS NOW
				GL.PushMatrix();
				
				mat.SetPass(0);
				// Stops at count-1 because segment j runs from section j to j+1.
				for (int j = 0; j < trailCount[i]-1; j++) {
					
					if (bodyTrail[i][j].ElapsedTime < lifetime) {
						renderTrail(i, j);
					}
				}
				
				GL.PopMatrix();
			}
		}
		
		//RENDER ONE TRAIL
		void renderTrail(int bodyIndex, int currentTrail) {
			
			//NEED AT LEAST 2 TRAILS TO RENDER A SECTION
			if (trailCount[bodyIndex] < 2) {
				return;
			}
			
			//INTERPOLATORS
			Vector3[] ptsStart = new Vector3[4];
			Vector3[] ptsEnd = new Vector3[4];
			// Past either end, p0 clamps to section 0 and p3 reuses section currentTrail-1. With
			// only two sections p3 is section 0. Example with 5 sections: segment 3 uses sections
			// 2, 3, 4, 2.
			if (currentTrail < 1) {
				ptsStart[0] = bodyTrail[bodyIndex][0].start;
			}
			else {
				ptsStart[0] = bodyTrail[bodyIndex][currentTrail-1].start;
			}
			ptsStart[1] = bodyTrail[bodyIndex][currentTrail+0].start;
			ptsStart[2] = bodyTrail[bodyIndex][currentTrail+1].start;
			
			if (trailCount[bodyIndex]-1 == 1) {
				ptsStart[3] = bodyTrail[bodyIndex][0].start;
			}
			else if (currentTrail+2 > trailCount[bodyIndex]-1) {
				ptsStart[3] = bodyTrail[bodyIndex][currentTrail-1].start;
			}
			else {
				ptsStart[3] = bodyTrail[bodyIndex][currentTrail+2].start;
			}
			
			//ENDS
			if (currentTrail < 1) {
				ptsEnd[0] = bodyTrail[bodyIndex][0].end;
			}
			else {
				ptsEnd[0] = bodyTrail[bodyIndex][currentTrail-1].end;
			}
			ptsEnd[1] = bodyTrail[bodyIndex][currentTrail+0].end;
			ptsEnd[2] = bodyTrail[bodyIndex][currentTrail+1].end;
			if (trailCount[bodyIndex]-1 == 1) {
				ptsEnd[3] = bodyTrail[bodyIndex][0].end;
			}
			else if (currentTrail+2 > trailCount[bodyIndex]-1) {
				ptsEnd[3] = bodyTrail[bodyIndex][currentTrail-1].end;
			}
			else {
				ptsEnd[3] = bodyTrail[bodyIndex][currentTrail+2].end;
			}
			
			//CONFIGURE THE COLOR
			GL.Begin(GL.QUADS);
			Color c = Color.white;
			c.a = 1f;
			
			//INIT THE UVS
		    motionTrailSection current = bodyTrail[bodyIndex][currentTrail+0];
		    motionTrailSection next = bodyTrail[bodyIndex][currentTrail+1];
			
			//BUILD THE PLUS TRAIL
		    float currentFactor = (float)currentTrail / (float)(trailCount[bodyIndex] - 1);
		    float nextFactor = (float)(currentTrail + 1) / (float)(trailCount[bodyIndex] - 1);
		    Vector3 dir = (current.start - next.start);
			float m = dir.magnitude;
			// This is the step in t, chosen so each quad covers about curveTessel units of the
			// start edge. addTrail keeps adjacent starts between minDist and 2 units apart, so
			// with the defaults a segment gets 16 to 40 quads.
			float lineSegment = curveTessel / m;
	    	Vector3 catMullResultStart = Vector3.zero;
	    	Vector3 catMullResultEnd = Vector3.zero;
	    	for (float k = 0; k < 1f; k += lineSegment)
	        {
		    	// Clamping makes the last quad end exactly at t = 1 when the step does not divide
		    	// 1 evenly.
		    	float nextStep = Mathf.Clamp01(k + lineSegment);
		        float uvInterpolant = 1f;
			
				//COLORS
				c.a= interpolate(current.startAlpha, next.startAlpha, k);
		        uvInterpolant = interpolate(currentFactor, nextFactor, k);	
				//START -- BL
				CatmullRomCalc(out catMullResultStart, k, 
			               ptsStart[0], ptsStart[1], 
			               ptsStart[2], ptsStart[3]);
				GL.Color(c);
		        GL.TexCoord2(uvInterpolant, 0f);
		        GL.Vertex(catMullResultStart);
	
				//END -- BR
				CatmullRomCalc(out catMullResultEnd, k,
			               ptsEnd[0], ptsEnd[1],
			               ptsEnd[2], ptsEnd[3]);
				GL.Color(c);
		        GL.TexCoord2(uvInterpolant, 1f);
		        GL.Vertex(catMullResultEnd);
	
				//SECOND COLOR
				c.a= interpolate(current.startAlpha, next.startAlpha, nextStep);
		        uvInterpolant = interpolate(currentFactor, nextFactor, nextStep);	
				//SCOND END -- TR
				CatmullRomCalc(out catMullResultEnd, nextStep,
			               ptsEnd[0], ptsEnd[1],
			               ptsEnd[2], ptsEnd[3]);
				GL.Color(c);
		        GL.TexCoord2(uvInterpolant, 1f);
		        GL.Vertex(catMullResultEnd);
				
				//SECOND START --- TL
				 CatmullRomCalc(out catMullResultStart, nextStep,
			                   ptsStart[0], ptsStart[1],
			                   ptsStart[2], ptsStart[3]);
				GL.Color(c);
		        GL.TexCoord2(uvInterpolant, 0f);
		        GL.Vertex(catMullResultStart);
			}

			GL.End();
		}
	
		/**
	 	* Update the trail
	 	*/
		void updateTrail(int bodyIndex, Vector3 inStart, Vector3 inEnd, bool addMoreTrails) {
			
			//ADD ANOTHER TRAIL
			if (addMoreTrails && trailCount[bodyIndex] < maxMotionTrails) {
				// The new section starts at age 0 and is then aged with the rest below.
				addTrail(bodyIndex, inStart, inEnd);
			}

			//REMOVE THE OLD TRAILS
			float currentTime = Time.time;
			// All sections age by the same amount and new ones are appended at age 0, so index 0
			// is always the oldest and expires first. The shift drops index 0, and i-- re-examines
			// the section moved into slot i.
			if (trailCount[bodyIndex] > 0) {
				for (int i = 0; i < trailCount[bodyIndex]; i++) {
					
					//INCREASE THE FADEOUT
					bodyTrail[bodyIndex][i].ElapsedTime +=
					       (currentTime - lastTime[bodyIndex]);
	
					//DELETE OLD MOTION TRAILS 
			        if (bodyTrail[bodyIndex][i].ElapsedTime > lifetime) {
			            trailCount[bodyIndex] -= 1;
			            i--;
			            for (int j = 0; j < trailCount[bodyIndex]; j++) {
			               bodyTrail[bodyIndex][j] = bodyTrail[bodyIndex][j + 1];
			            }
			        }
			    }
			}
		    // Kept per body part, so the next call ages sections only by the time since this one.
		    lastTime[bodyIndex] = Time.time;
		}
		
		void addTrail(int bodyIndex, Vector3 inStart, Vector3 inEnd) {

			// Repeats the caller's check and keeps the write below inside the array.
			if (trailCount[bodyIndex] > maxMotionTrails - 1) {
				return;
			}

			//MAKE SURE ITS FAR ENOUGH FROM THE LAST ONE
			Vector3 newPos = lastAddedPos[bodyIndex] - inStart;
			float minDistSquared = minDist*minDist;
			if (newPos.sqrMagnitude < minDistSquared) {
				return;
			}
			
			//HE'S MOVING TOO FAST, SO IGNORE THIS ONE
			if (trailCount[bodyIndex] > 0 && newPos.sqrMagnitude > 4.0f) {
				return;
			}
			
			lastAddedPos[bodyIndex] = inStart;
			bodyTrail[bodyIndex][trailCount[bodyIndex]].start = inStart;
			bodyTrail[bodyIndex][trailCount[bodyIndex]].end = inEnd;
			bodyTrail[bodyIndex][trailCount[bodyIndex]].ElapsedTime = 0;
			bodyTrail[bodyIndex][trailCount[bodyIndex]].startAlpha = 1.0f;
			trailCount[bodyIndex]++;
		}
}
