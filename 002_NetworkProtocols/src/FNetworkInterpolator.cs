/*
 * Smooths a networked object's motion by buffering received position and rotation snapshots and
 * showing the object a fixed window behind network time. The owner writes its transform into each
 * serialization. Receivers store timestamped states in a 16-entry buffer, and Update blends
 * between the two states that bracket the delayed time.
 */
using UnityEngine;

public class FNetworkInterpolatorState {
    public double TimeStamp;
    public Vector3 Position;
    public Quaternion Rotation;
}

[RequireComponent( typeof( NetworkView ) )]	
public class FNetworkInterpolator : MonoBehaviour {
	
	public const double cInterpolationWindow = 0.1f;
	
	protected CircularBuffer< FNetworkInterpolatorState > mStateBuffer = new CircularBuffer< FNetworkInterpolatorState >( 16, true );
	
	void OnSerializeNetworkView( BitStream stream, NetworkMessageInfo info ) {
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		stream.Serialize( ref position );
		stream.Serialize( ref rotation );
		
		// Serialize both writes and reads, so on the reading side the locals now hold the received
		// values. Packets stamped earlier than the buffer's first state are dropped.
		if ( stream.isReading ) {
			if ( !mStateBuffer.IsEmpty() ) {
				FNetworkInterpolatorState firstState = mStateBuffer.PeekFirst();
				if ( firstState != null ) {
					if ( info.timestamp < firstState.TimeStamp ) {
						return;
					}
				}
			}
			
			FNetworkInterpolatorState state = new FNetworkInterpolatorState();
			state.TimeStamp = info.timestamp;
			state.Position = position;
			state.Rotation = rotation;
			
			mStateBuffer.Add( state );
		}
	}
	
	void Update() {
		if ( mStateBuffer.IsEmpty() ) {
			return;
		}
			
		double time = Network.time - cInterpolationWindow;
		FNetworkInterpolatorState lhsState = null;
		FNetworkInterpolatorState rhsState = null;
		// Walking with PeekBack from index 0, the loop stops at the first state stamped at or
		// before the render time. The state visited just before it becomes the right-hand side. If
		// no state qualifies, the last one visited is used alone.
		for ( int i = 0; i < mStateBuffer.Size; ++i ) {
			lhsState = mStateBuffer.PeekBack( i );
			
			if ( lhsState.TimeStamp <= time ) {
				if ( i > 0 ) {
					rhsState = mStateBuffer.PeekBack( i - 1 );
				}
				break;
			}
		}
		
		double delta = 0.0;
		if ( rhsState != null ) {
			delta = rhsState.TimeStamp - lhsState.TimeStamp;
		}
		
		if ( delta < FMath.Epsilon ) {
			transform.position = lhsState.Position;
			transform.rotation = lhsState.Rotation;
			return;
		}

		// Example: a Network.time of 10.0 gives a time of 9.9. Between states at 9.85 and 9.95,
		// lerp = 0.05 / 0.1 = 0.5.
		float lerp = (float)( (time - lhsState.TimeStamp) / delta );

        transform.position = Vector3.Lerp( lhsState.Position, rhsState.Position, lerp );
        transform.rotation = Quaternion.Slerp( lhsState.Rotation, rhsState.Rotation, lerp );
	}
}
