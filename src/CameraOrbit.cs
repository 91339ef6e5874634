/*
 * Orbits the camera around a target. A mouse drag inside dragArea sets pitch (alpha) and yaw
 * (beta) relative to the angles at drag start. After release, the last drag motion's angular
 * velocity keeps spinning the rotation r and decays by damping. InterpolateTo eases distance and
 * angles over time instead. The unit direction offset, distance, sourceOffset (always offset ×
 * distance after clamping), r, alpha and beta are shared by all of these. Each Update re-clamps
 * them, places the camera at the target, aims it, shifts it so the view fits screenArea,
 * optionally blends toward a mix pose, and keeps it at least 0.1 above the ground.
 */
using UnityEngine;

public class CameraOrbit : MonoBehaviour {
	/// <summary>
	/// Flags apply only while dragging. LimitOnY bounds alpha with minAngle.y/maxAngle.y, and
	/// LimitOnX bounds beta with minAngle.x/maxAngle.x.
	/// </summary>
	[System.Flags]
	public enum Limits
	{
		None	 = 0x00,
		LimitOnX = 0x01,
		LimitOnY = 0x02,
		LimitOnXY= 0x03
	}

	public Transform target;
	public Limits limits;
	public Rect screenArea;
	/// <summary>
	/// Tested with the mouse y flipped (Screen.height − y), so the rect uses a top-left origin.
	/// </summary>
	public Rect dragArea;
	public Vector3 pivotOffset = Vector3.zero;
	public Vector3 targetOffset= Vector3.zero;
	/// <summary>
	/// Pivot-to-camera vector in the target's local space; Awake clamps it into distance and
	/// angles.
	/// </summary>
	public Vector3 sourceOffset= Vector3.back;
	/// <summary>
	/// x bounds beta (yaw) and y bounds alpha (pitch), in degrees.
	/// </summary>
	public Vector2 minAngle = Vector2.one * -180.0f;
	public Vector2 maxAngle = Vector2.one *  180.0f;
	public float   minDistance = 1.0f;
	public float   maxDistance = 10.0f;
	public float   damping = 0.2f;
	public Vector2 dragScale = Vector2.one;
	public float   angularVelocityMultiplier = 0.1f;
	public float   maxAngularVelocity = 90.0f;

	protected    bool  isDragging;
	protected    Vector2 dragStartPoint;
	protected    Vector2 dragLastPoint;
	protected    Vector2 dragStartAlphaBeta;
	protected    Vector2 dragMinDelta;
	protected    Vector2 dragMaxDelta;
	/// <summary>
	/// Angular velocity in radians per second (times angularVelocityMultiplier), used as a pure
	/// quaternion when r is integrated in Update.
	/// </summary>
	protected 	 Vector3 w = Vector3.zero;
	protected 	 bool inputEnabled;

	protected 	float 		distance;
	protected	Vector3 	offset;
	protected	Quaternion 	r;
	protected 	float   	alpha;
	protected	float   	beta;
	protected	bool  		isInterpolating;
	protected	float 		startTime;
	protected	float 		endTime; 
	protected	float   	startDistance;
	protected	float  		endDistance;
	protected	float   	startAlpha;
	protected	float   	endAlpha;
	protected	float   	startBeta;
	protected	float   	endBeta;
	protected	Vector3		mixPosition;
	protected	Quaternion	mixRotation;
	protected	float		mixWeight;


	public	bool IsDragging
	{
		get { return isDragging; }
	}
	public	bool InputEnabled
	{
		get { return inputEnabled; }
		set
		{
			inputEnabled = value;
			if( false == inputEnabled && isDragging ) isDragging = false;
		}
	}
	public	float Distance
	{
		get { return distance; }
		set
		{
			// Only sourceOffset is rebuilt; with bounds 1..10, setting 15 stores 10.
			distance	= Mathf.Clamp( value, minDistance, maxDistance );
			sourceOffset= offset * distance;
		}
	}
	public	Vector3 AngularVelocity
	{
		get { return w; }
		set { w = value;}
	}
	public	float Alpha
	{
		get { return alpha; }
	}
	public	float Beta
	{
		get { return beta; }
	}

	//Wraps an angle once towards [-180, 180] and clamps it into [min, max]
	protected float ClampAngle( float angle, float min, float max )
	{
		// A single wrap is enough for eulerAngles in 0..360. For example, 350 becomes −10 and 200
		// becomes −160 before clamping.
		if( angle < -180 ) angle += 360;
		if( angle >  180 ) angle -= 360;
		return Mathf.Clamp( angle, min, max );
	}

	protected void UpdateDragging()
	{
		Vector3 prevOffset = offset;
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		// Angles are measured from the drag start point, not added up each frame, so dragging back
		// restores the start view. Vertical mouse motion drives alpha and horizontal motion drives
		// beta; with dragScale.y 0.5, a 40 px move gives dalpha 20.
		float dalpha = Mathf.Clamp( ( dragLastPoint.y - dragStartPoint.y ) * dragScale.y, dragMinDelta.x, dragMaxDelta.x );
		float dbeta = Mathf.Clamp( ( dragLastPoint.x - dragStartPoint.x ) * dragScale.x, dragMinDelta.y, dragMaxDelta.y );
		offset = Quaternion.Euler( dragStartAlphaBeta.x + dalpha, dragStartAlphaBeta.y + dbeta, 0 ) * Vector3.forward;
		// The axis is the cross product of last frame's and this frame's direction; identical
		// directions give a zero axis and so zero w.
		w = Vector3.Cross( prevOffset, offset ).normalized;
		// Degrees become radians per second. For example, a 2° change over dt 0.02 with multiplier
		// 0.1 gives about 0.175.
		w *= Vector3.Angle( prevOffset, offset ) * angularVelocityMultiplier * Mathf.PI/180 / dt;
		sourceOffset = offset * distance;
	}

	protected void ClampSourceOffsetAndDistance()
	{
		// Derives length and direction from sourceOffset, reads angles back from the rotation,
		// clamps pitch and yaw, and rebuilds r with zero roll. After this, offset, sourceOffset,
		// alpha and beta agree.
		distance = Mathf.Clamp( sourceOffset.magnitude, minDistance, maxDistance );
		offset = sourceOffset / distance;
		r = Quaternion.FromToRotation( Vector3.forward, offset );
		Vector3 angles = r.eulerAngles;
		alpha = ClampAngle( angles.x, minAngle.y, maxAngle.y );
		beta = ClampAngle( angles.y, minAngle.x, maxAngle.x );
		r = Quaternion.Euler( alpha, beta, 0.0f );
		offset = r * Vector3.forward;
		sourceOffset = offset * distance;
	}

	protected void StartDragging( Vector2 point )
	{
		isDragging = true;
		dragStartPoint = point;
		dragLastPoint = point;
		dragStartAlphaBeta = new Vector2( alpha, beta );
		// With a limit flag set, the delta is bounded so start + delta stays in range. For
		// example, alpha 10 with minAngle.y −30 and maxAngle.y 60 allows dalpha −40..50; without
		// the flag it is unbounded.
		dragMinDelta = new Vector2( ( limits & Limits.LimitOnY ) == Limits.LimitOnY ? minAngle.y - alpha : float.MinValue, 
		  							( limits & Limits.LimitOnX ) == Limits.LimitOnX ? minAngle.x - beta : float.MinValue );
		dragMaxDelta = new Vector2( ( limits & Limits.LimitOnY ) == Limits.LimitOnY ? maxAngle.y - alpha : float.MaxValue, 
									( limits & Limits.LimitOnX ) == Limits.LimitOnX ? maxAngle.x - beta : float.MaxValue );

		// Clearing w stops any leftover spin so the drag fully takes over.
		w = Vector3.zero;										
	}

	protected void ContinueDragging( Vector2 point )
	{
		dragLastPoint = point;
		dragLastPoint = point;
		UpdateDragging();
	}

	/// <summary>
	/// The final UpdateDragging leaves w set from the last movement, and Update keeps integrating
	/// it as inertia after release.
	/// </summary>
	protected void EndDragging( Vector2 point )
	{
		dragLastPoint = point;
		UpdateDragging();
		isDragging = false;	
	}

	protected void UpdateInputs()
	{
		if( !isDragging && Input.GetMouseButtonDown(0) )
		{
			// Only differences between drag points are used later, so the unflipped position is
			// passed on.
			if( dragArea.Contains( new Vector2( Input.mousePosition.x, Screen.height - Input.mousePosition.y ) ) )
			{
				StartDragging( Input.mousePosition );
			}
		} 
		if  ( isDragging )
		{
			if( Input.GetMouseButtonUp(0) )
			{
				EndDragging( Input.mousePosition );
			}
			else
			{
				ContinueDragging( Input.mousePosition );
			}			
		}
	}

	/// <summary>
	/// Widens the view so that what the full camera showed fits inside screenArea. It moves the
	/// camera back by the larger of the pull-backs needed for width and for height, then shifts it
	/// sideways and vertically. For a centred screenArea, screenArea.x/offsetX is −1, so there is
	/// no sideways shift; with screenArea.x 0, the factor is 1 and the full extra half-width is
	/// applied.
	/// </summary>
	protected void AdjustPanning()
	{
		float fovHalf		= camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
		float tanHalfFovY	= Mathf.Tan( fovHalf );
		float tanHalfFovX	= camera.aspect * tanHalfFovY;

		float halfHeightAtDefaultDistance = tanHalfFovY * distance;
		float halfWidthAtDefaultDistance = camera.aspect * halfHeightAtDefaultDistance;
		float desiredHalfHeightAtDefaultDistance = halfHeightAtDefaultDistance * camera.pixelHeight/screenArea.height;
		float desiredHalfWidthAtDefaultDistance = halfWidthAtDefaultDistance * camera.pixelWidth/screenArea.width;
		float widthDiffOverTanHalfFovX = ( desiredHalfWidthAtDefaultDistance - halfWidthAtDefaultDistance  ) / tanHalfFovX;
		float heightDiffOverTanHalfFovY = ( desiredHalfHeightAtDefaultDistance - halfHeightAtDefaultDistance ) / tanHalfFovY;
		// The larger pull-back wins, and the other half-extent is recomputed from the aspect ratio
		// so both match the new distance.
		if( heightDiffOverTanHalfFovY >= widthDiffOverTanHalfFovX )
		{
			desiredHalfWidthAtDefaultDistance = camera.aspect * desiredHalfHeightAtDefaultDistance;
			transform.position -= transform.forward * heightDiffOverTanHalfFovY;
		}
		else
		{
			desiredHalfHeightAtDefaultDistance = desiredHalfWidthAtDefaultDistance/camera.aspect;
			transform.position -= transform.forward * widthDiffOverTanHalfFovX;
		}
		
		float offsetX = -(Screen.width - screenArea.width)*0.5f;
		float offsetY = -(Screen.height - screenArea.height)*0.5f;

		transform.position += transform.right * ( desiredHalfWidthAtDefaultDistance - halfWidthAtDefaultDistance ) * ( 1.0f + ( Mathf.Abs( offsetX ) > float.Epsilon ? screenArea.x/offsetX : 0.0f ) );
		transform.position -= transform.up 	 * ( desiredHalfHeightAtDefaultDistance - halfHeightAtDefaultDistance ) * ( 1.0f + ( Mathf.Abs( offsetY ) > float.Epsilon ? screenArea.y/offsetY : 0.0f ) );
	}

	protected void UpdateInterpolation() 
	{
        float t = TimeManager.Instance.MasterSource.TotalTime;
		// Elapsed time is held to 0..duration, then eased onto 0..1.
		float x = Mathf.Max( 0.0f, Mathf.Min( endTime, t ) - startTime );
		x = DALTETEC.Math.DALTETECEasing.EaseInOutQuad( x, 0.0f, 1.0f, endTime - startTime );
		// While dragging, the drag keeps control of the angles and only distance follows the
		// interpolation.
		if(! isDragging ) 
		{
			alpha	= Mathf.Lerp( startAlpha, endAlpha, x );
			beta	= Mathf.Lerp( startBeta,  endBeta,  x );
			r = Quaternion.Euler( alpha, beta, 0.0f );	
			offset = r * Vector3.forward;
		}
		distance= Mathf.Lerp( startDistance,  endDistance,  x ); 
		sourceOffset = offset * distance;
		// The interpolation ends on the first update at or after endTime.
		if( t >= endTime ) isInterpolating = false;
	}

	public void ResetDragging()
	{
		isDragging	= false;
		w = Vector3.zero;
	}

	public void ResetSourceOffset( Vector3 newSourceOffset )
	{
		sourceOffset = newSourceOffset;
		ClampSourceOffsetAndDistance();
	}

	public void InterpolateTo( float newDistance, float newAlpha, float newBeta, float duration )
	{
		isInterpolating = true;
        startTime = TimeManager.Instance.MasterSource.TotalTime;
		endTime = startTime + duration;
		startAlpha = alpha;
		// Alpha targets are clamped with the y bounds and beta targets with the x bounds, matching
		// ClampSourceOffsetAndDistance.
		endAlpha = Mathf.Clamp( newAlpha, minAngle.y, maxAngle.y );

		startBeta = beta;
		endBeta = Mathf.Clamp( newBeta, minAngle.x, maxAngle.x );
		startDistance = distance;
		endDistance = Mathf.Clamp( newDistance, minDistance, maxDistance ); 

		// Zeroing w keeps inertia from fighting the interpolation.
		w = Vector3.zero;
	}

	public void InterpolateImmediateTo( float newDistance, float newAlpha, float newBeta )
	{
		endAlpha = Mathf.Clamp( newAlpha, minAngle.y, maxAngle.y );
		endBeta = Mathf.Clamp( newBeta, minAngle.x, maxAngle.x );
		endDistance = Mathf.Clamp( newDistance, minDistance, maxDistance ); 

		alpha = endAlpha;
		beta = endBeta;
		distance = endDistance;
		r = Quaternion.Euler( alpha, beta, 0.0f );				
		offset = r * Vector3.forward;		
		sourceOffset = offset * distance;
		w = Vector3.zero;
	}

	public	void MixWith( Vector3 position, Quaternion rotation, float weight )
	{
		mixPosition = position;
		mixRotation = rotation;
		// The blend is applied after panning each Update; UndoMix sets the weight to 0, which
		// switches it off.
		mixWeight   = Mathf.Clamp01( weight );
	}

	public	void UndoMix()
	{
		mixWeight = 0.0f;
	}

	public void Awake()
	{
		inputEnabled = true;
		// Turns the inspector's sourceOffset into consistent distance, angles and r before the
		// first Update.
		ClampSourceOffsetAndDistance();
	}

	private void Update () 
	{
		if( null == target ) return;

		if  ( inputEnabled ) 
		{
			UpdateInputs();
		}
	
		// Input is still read while paused, but no motion is applied.
		if( TimeManager.Instance.MasterSource.IsPaused ) return;
		float dt = TimeManager.Instance.MasterSource.DeltaTime;

		if( isDragging && isInterpolating ) isInterpolating = false;

		if ( false == isInterpolating )
		{
			// Integrates dq/dt = ½·ω·q for one step with ω as the pure quaternion (w, 0), then
			// renormalises r so it stays a unit rotation.
			Quaternion spin = new Quaternion( w.x, w.y, w.z, 0.0f ) * r;
			float halfDt = dt * 0.5f;
			r.x += spin.x * halfDt;
			r.y += spin.y * halfDt;
			r.z += spin.z * halfDt;
			r.w += spin.w * halfDt;
			float d = r.x*r.x + r.y*r.y + r.z*r.z + r.w*r.w;
			if( d > float.Epsilon ) 
			{
				d = 1.0f/Mathf.Sqrt( d );
				r.x *= d;
				r.y *= d;
				r.z *= d;
				r.w *= d;
			}
			offset = r * Vector3.forward;
			sourceOffset = offset * distance;

			// Damping is a per-second fraction; with 0.2, w keeps 80% after one second whatever
			// the frame rate.
			w *= Mathf.Pow( 1.0f - Mathf.Clamp01( damping ), dt );
			if( Vector3.Dot( w, w ) < float.Epsilon ) w = Vector3.zero;
		}
		
		if( isInterpolating ){
			UpdateInterpolation();
		}

		// Clamping runs after both inertia and interpolation, so neither can leave the angle or
		// distance bounds.
		ClampSourceOffsetAndDistance();
		// pivotOffset and sourceOffset are local to the target, so the orbit follows its rotation.
		transform.position = target.TransformPoint( pivotOffset + sourceOffset );
		transform.LookAt( target.TransformPoint( targetOffset ), Vector3.up );

		AdjustPanning();
		if( mixWeight > float.Epsilon )
		{
			transform.position = Vector3.Lerp( transform.position, mixPosition, mixWeight );
			transform.rotation = Quaternion.Slerp( transform.rotation, mixRotation, mixWeight );
		}
		
		Vector3 p = transform.position;
        p.y = Mathf.Max(p.y, 0.1f);
        transform.position = p;
	}
}
