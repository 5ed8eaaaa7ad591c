/*
 * Draws up to two ribbon trails behind the object, each swept by a pair of child markers whose
 * local positions are read once in Start. While the renderer is enabled or sections remain, a
 * coroutine started from FixedUpdate samples the markers in world space. It appends a section when
 * the start marker has moved far enough, and ages out old ones. OnRenderObject joins consecutive
 * sections with GL quads, smoothing both edges with Catmull-Rom curves.
 */
using UnityEngine;
using System.Collections;

public class MotionTrails : MonoBehaviour
{
	public Material mat;
	public Color[] colors;
	
	
	/// <summary>
	/// One sampled cross-section: both marker positions in world space when added, and its age.
	/// </summary>
	struct motionTrailSection
	{
		public float ElapsedTime;
		public Vector3 start;
		public Vector3 end;
		public float startAlpha;
	};
	/// <summary>
	/// Time.time of the previous updateTrail call per trail, so each call adds only the time since
	/// then to every section's age.
	/// </summary>
	float[] lastTime=new float[2];
	/// <summary>
	/// Live sections per trail, at indices 0 to count-1, oldest first, because addTrail appends and
	/// expiry shifts from the front.
	/// </summary>
	int[] trailCount=new int[2];
	motionTrailSection[][] mTrail; //motionTrail sections
	public int maxMotionTrails = 20;
	public float lifetime = 0.9f;
	public float minDist = 0.8f;
	
	float curveTessel = .05f;
	private Vector3[] lastAddedPos=new Vector3[2];
	private Vector3 startPos=Vector3.zero;
	private Vector3 endPos=Vector3.zero;
	private Vector3 startPos2=Vector3.zero;
	private Vector3 endPos2=Vector3.zero;

	/// <summary>
	/// Uniform Catmull-Rom between p1 and p2: at t=0 only 2*p1 survives, giving p1; at t=1 the p0
	/// and p3 terms cancel, leaving p2.
	/// </summary>
	void CatmullRomCalc(out Vector3 Out,float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float a=t*t;
		float b=a*t;
		Out.x=0.5f *( 2f*p1.x+(-p0.x+p2.x)*t+(2f*p0.x-5f*p1.x+4f*p2.x-p3.x)*a+(-p0.x+3f*p1.x-3f*p2.x+p3.x)*b);

		Out.y=0.5f *( 2f*p1.y+(-p0.y+p2.y)*t+(2f*p0.y-5f*p1.y+4f*p2.y-p3.y)*a+(-p0.y+3f*p1.y-3f*p2.y+p3.y)*b);

		Out.z=0.5f *( 2f*p1.z+(-p0.z+p2.z)*t+(2f*p0.z-5f*p1.z+4f*p2.z-p3.z)*a+(-p0.z+3f*p1.z-3f*p2.z+p3.z)*b);

	}

	float interpolate(float from,float to,float factor)
	{
		return from+(factor*(to-from));
	}
	private bool updateTrailsStarted=false;
	private bool secondTrail=false;
	void OnEnable()
	{
		updateTrailsStarted=false;
	}
	void OnDisable()
	{
		updateTrailsStarted=false;
	}
	void Start()
	{
		mTrail=new motionTrailSection[2][];
		for(int i=0;i<2;i++) {
			mTrail[i] = new motionTrailSection[maxMotionTrails];	// create space for our structure
			lastTime[i] = Time.time;
			trailCount[i] = 0;
			lastAddedPos[i]=Vector3.zero;
		}
		Transform ms = transform.Find("start");
		if ( ms )
			startPos=ms.localPosition;
		else
			Debug.LogWarning ("Missing START marker");
		
		ms = transform.Find("end");
		if ( ms )
			endPos=ms.localPosition;
		else
			Debug.LogWarning ("Missing END marker");

		// The second trail is used only when both start2 and end2 exist; a missing start or end
		// marker just logs and stays at the local origin.
		ms = transform.Find("start2");
		if ( ms ) {
			startPos2=ms.localPosition;

			ms = transform.Find("end2");
			if ( ms ) {
				secondTrail=true;
				endPos2=ms.localPosition;
			}
		}

	}
	void FixedUpdate()
	{
		if ((trailCount[0]==0 && trailCount[1]==0) && !this.renderer.enabled) {
			return;
		}
		// StartCoroutine runs the loop up to its first yield, which sets the flag, so later calls
		// start no second loop.
		if ( !updateTrailsStarted )
			StartCoroutine( updateTrailsLoop());

	}

	IEnumerator updateTrailsLoop()
	{
		do {
			updateTrailsStarted=true;
			// Continues after the renderer is disabled until every section has expired; stored
			// sections keep their world positions while the object moves.
			while ( renderer.enabled || trailCount[0]>0 || trailCount[1]>0) {
				updateTrail( 0, transform.TransformPoint (startPos),transform.TransformPoint( endPos), true);
				if (secondTrail)
					updateTrail( 1, transform.TransformPoint (startPos2),transform.TransformPoint( endPos2), true);
				// WaitForSeconds resumes no earlier than the next frame, so sampling happens at
				// most once per frame.
				yield return new WaitForSeconds(0.01f);
				
			}
		} while (false);
		updateTrailsStarted=false;
	}
	[RenderBeforeQueues (4000)]
	void OnRenderObject(int queueIndex)
	{
		if ((trailCount[0]==0 && trailCount[1]==0) || !this.renderer.enabled) {
			return;
		}
		GL.PushMatrix();
		mat.SetPass(0);
		for(int j=0;j<2;j++) {
			if ( j==1 && !secondTrail) break;
			// Each drawn piece spans section i to i+1, so the last section is only an end point.
			for(int i=0;i < trailCount[j]-1;i++) {
				if (mTrail[j][i].ElapsedTime < lifetime) { // only render sections still within their lifetime
					renderTrail(j,i);
				} // end of elapsedTime<lifetime if test
			}
		}
		GL.PopMatrix();
	}
	void renderTrail(int whichTrail,int currentTrail)
	{
		if ( trailCount[whichTrail] < 2 ) return;
		
		var p=new Vector3[4];
		var d=new Vector3[4];
		// p0 falls back to section 0 at the first segment; p3 is section 0 when only two sections
		// exist, else section currentTrail-1 past the last index, e.g. 4 sections and currentTrail
		// 2 give section 1.
		p[0]=(currentTrail<1?mTrail[whichTrail][0].start:mTrail[whichTrail][currentTrail-1].start);
		p[1]=mTrail[whichTrail][currentTrail].start;
		p[2]=mTrail[whichTrail][currentTrail+1].start;
		p[3]=(( (trailCount[whichTrail]-1)==1)?mTrail[whichTrail][0].start:(((currentTrail+2)>trailCount[whichTrail]-1)?mTrail[whichTrail][currentTrail-1].start:mTrail[whichTrail][currentTrail+2].start));
		
		
		// create d
		d[0]=(currentTrail<1?mTrail[whichTrail][0].end:mTrail[whichTrail][currentTrail-1].end);
		d[1]=mTrail[whichTrail][currentTrail].end;
		d[2]=mTrail[whichTrail][currentTrail+1].end;
		d[3]=(( (trailCount[whichTrail]-1)==1)?mTrail[whichTrail][0].end:(((currentTrail+2)>trailCount[whichTrail]-1)?mTrail[whichTrail][currentTrail-1].end:mTrail[whichTrail][currentTrail+2].end));
		
		
		motionTrailSection mt=mTrail[whichTrail][currentTrail];
		motionTrailSection mt2=mTrail[whichTrail][currentTrail+1];
		
		// Texture u runs 0 to 1 over the trail: with 5 sections, segment 1 spans 0.25 to 0.5.
		float u=(float)currentTrail / (float)(trailCount[whichTrail]-1);		// creating our u,v coordinates
		float u2=(float)(currentTrail+1) / (float)(trailCount[whichTrail]-1);
		
		
		Vector3 node1=mt.start-mt2.start;
		float dist=node1.magnitude;
		// With 0.05 and a length of 0.8 the step is 0.0625, giving 16 quads; a zero length makes
		// it infinite, drawing one quad from 0 to 1.
		float tessellate=curveTessel/dist;
		
		Vector3 Out=Vector3.zero;
		Vector3 Out2=Vector3.zero;
		var co=new Color();
		co.r =1;
		co.g=1;
		co.b=1;
		co.a=1;
		GL.Begin(GL.QUADS);
		// Vertex order per quad: start edge at more, end edge at more, end edge at t, start edge
		// at t; clamping t ends the last quad exactly at the next section.
		for(float more=0f;more<1;more+=tessellate) {
			float t=Mathf.Clamp01(more+tessellate);
			float uu=1f;
			
			co.a=interpolate(mt.startAlpha,mt2.startAlpha,more);
			GL.Color(co);
			
			uu=interpolate(u,u2,more);
			CatmullRomCalc(out Out,more,p[0],p[1],p[2],p[3]);
			GL.TexCoord2(uu,0);
			GL.Vertex(Out);
			
			
			
			CatmullRomCalc(out Out2,more,d[0],d[1],d[2],d[3]);
			GL.TexCoord2(uu,1);
			GL.Vertex(Out2);
			
			co.a=interpolate(mt.startAlpha,mt2.startAlpha,t);
			GL.Color(co);
			
			uu=interpolate(u,u2,t);
			CatmullRomCalc(out Out2,t,d[0],d[1],d[2],d[3]);
			GL.TexCoord2(uu,1);
			GL.Vertex(Out2);
			
			
			CatmullRomCalc(out Out,t,p[0],p[1],p[2],p[3]);
			GL.TexCoord2(uu,0);
			GL.Vertex(Out);
			
			
		}
		GL.End();
		
	}
	void updateTrail(int whichTrail, Vector3 inStart, Vector3 inEnd, bool addMoreTrails)
	{
		
		if ( addMoreTrails && trailCount[whichTrail]<maxMotionTrails)
			addTrail( whichTrail,inStart, inEnd);
		
		// increment elapsedTime of each trail section
		float currentTime=Time.time;
		if ( trailCount[whichTrail] > 0 ) {
			for(int i=0;i<trailCount[whichTrail];i++) {
				mTrail[whichTrail][i].ElapsedTime += (currentTime - lastTime[whichTrail]);
				// Every section ages equally and index 0 is oldest, so the first expired one is at
				// index 0; the shift drops it and i-- rechecks that index.
				if (mTrail[whichTrail][i].ElapsedTime > lifetime) {
					trailCount[whichTrail]--;
					i--;
					for(int j=0;j<trailCount[whichTrail];j++) {
						mTrail[whichTrail][j]=mTrail[whichTrail][j+1];
					}
				}
			}
		}
		
		lastTime[whichTrail]=Time.time;
		
		
		
	}
	void addTrail( int whichTrail,Vector3 inStart, Vector3 inEnd)
	{
		
		if (trailCount[whichTrail] > maxMotionTrails-1) {	// if we are maxxed out
			return;					// do not allow any additional trails
		}
		
		// The first comparison is against the origin, since lastAddedPos starts at zero.
		Vector3 Line=lastAddedPos[whichTrail] - inStart;
		float dist=minDist*minDist;
		if ( Line.sqrMagnitude < dist) 
			return;
		
		// A jump over 2 units adds nothing and keeps lastAddedPos, so no section is added until
		// the marker is back within 2 units or the trail empties.
		if ( trailCount[whichTrail] >0 && Line.sqrMagnitude >4) return;
		
		
		lastAddedPos[whichTrail]=inStart;
		mTrail[whichTrail][trailCount[whichTrail]].start = inStart;		// configure start
		mTrail[whichTrail][trailCount[whichTrail]].end = inEnd;		// configure end
		mTrail[whichTrail][trailCount[whichTrail]].ElapsedTime = 0;		// configure ElapsedTime as 0 
		mTrail[whichTrail][trailCount[whichTrail]].startAlpha = 1.0f;	// full strength alpha
		trailCount[whichTrail]++;		// we have another trail section. make sure to increment the count.
		
	}
	
}
