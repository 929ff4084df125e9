using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace CineCamera {
    // One shot: the points a travelling camera passes through, each with its position, its aim
    // and its lens, and the arithmetic that plays the shot back at any moment between its first
    // point and its last.  With only one point the shot is simply that point.  Position and aim
    // follow centripetal Catmull-Rom splines through the points; the lens follows a Hermite
    // spline along the log of its values.
    internal sealed class CinePath
    {
        private static readonly CultureInfo Plain = CultureInfo.InvariantCulture;

        // One shot cannot hold more points than this.
        public const int Most = 12;

        // The stock camera mode a shot can be made to turn by, and what each means.
        public enum Turn { North = 0, Stars = 1, Ship = 2, Heading = 3 }

        public static readonly string[] TurnSaid = {
            "north stays north (as the game's free camera keeps it)",
            "the stars stay where they are (as the game's orbital camera keeps it)",
            "they turn with the ship (as the game's locked camera does)",
            "they turn with the way the ship heads (as the game's chase camera does)",
        };

        // The mode a camera is really in now that "let the game choose" is taken out of the way.
        public static Turn TurnOf( FlightCamera camera )
        {
            // AUTO is resolved to the mode the game has picked for it.
            switch ( camera.mode == FlightCamera.Modes.AUTO ? camera.autoMode : camera.mode )
            {
                case FlightCamera.Modes.ORBITAL: return Turn.Stars;
                case FlightCamera.Modes.LOCKED:  return Turn.Ship;
                case FlightCamera.Modes.CHASE:   return Turn.Heading;
                default:                         return Turn.North;
            }
        }

        // The frame a point's direction is written against for the mode chosen, taken about the
        // craft's reference transform (or its own transform where it has none) and the local
        // "up" of the body it is near.
        public static Quaternion Frame( Turn turn, Vessel ship )
        {
            Transform tr = ship.ReferenceTransform != null ? ship.ReferenceTransform : ship.transform;
            Vector3 kept = ( ( Vector3 ) FlightGlobals.getUpAxis( ship.mainBody, tr.position ) ).normalized;
            switch ( turn )
            {
                case Turn.Stars:
                    return Quaternion.identity;
                case Turn.Ship:
                    return Quaternion.LookRotation( tr.up, -tr.forward );
                case Turn.Heading:
                    // The ship's nose, tipped a little toward its forward, laid flat against the
                    // local "up".
                    Vector3 head = Vector3.ProjectOnPlane( ( tr.up + tr.forward * 0.1f ).normalized, kept );
                    // The 1e-8 threshold treats a near-zero projection as no horizontal direction
                    // at all.
                    if ( head.sqrMagnitude < 1e-8f )            // a nose that is straight up or down
                        head = Vector3.ProjectOnPlane( tr.forward, kept );
                    if ( head.sqrMagnitude < 1e-8f )            // and a nose flat along the kept "up"
                        return North( kept );
                    return Quaternion.LookRotation( head.normalized, kept );
                default:
                    return North( kept );
            }
        }

        // A frame looking along the world "up" laid flat against the given "up", or along the
        // world forward where the two are parallel.
        private static Quaternion North( Vector3 up )
        {
            Vector3 horizontal = Vector3.ProjectOnPlane( Vector3.up, up );
            if ( horizontal.sqrMagnitude < 1e-8f )
                horizontal = Vector3.ProjectOnPlane( Vector3.forward, up );
            return Quaternion.LookRotation( horizontal.normalized, up );
        }

        public sealed class Point
        {
            public Vector3    At;
            public Quaternion Aim;
            public float      Lens;
        }

        public readonly List<Point> Points = new List<Point>();
        public Turn Turns = Turn.North;

        // A point's aim taken relative to the way the point looks from where it stands.
        private static Quaternion Against( Point p )
        {
            return Quaternion.Inverse( Looking( p.At ) ) * p.Aim;
        }

        // The way a point looks when its angle is untouched: from its position back toward the
        // origin, with the world "up" as up unless that is nearly along the line of sight.
        private static Quaternion Looking( Vector3 at )
        {
            // A point at the origin has no line of sight, so its aim is taken as it stands.
            if ( at.sqrMagnitude < 1e-8f )
                return Quaternion.identity;
            Vector3 from = -at.normalized;
            // Near the vertical, world "up" would be almost parallel to the view, so forward is
            // used as up instead.
            return Quaternion.LookRotation( from, Mathf.Abs( from.y ) < 0.999f ? Vector3.up : Vector3.forward );
        }

        // Easing in at the start of the shot and out at its end, with even progress in between.
        private static float Ease( float t )
        {
            if ( t <= 0f )
                return 0f;
            if ( t >= 1f )
                return 1f;
            const float E = 0.2f;                               // how far in to hold
            if ( t < E )
                return 1.25f * t * t / ( 2f * E );
            if ( t > 1f - E )
                return 1f - 1.25f * ( 1f - t ) * ( 1f - t ) / ( 2f * E );
            // 1.25 is 1 / (1 - E), which makes the ends meet. At t = 0.2 both pieces give 0.125
            // with slope 1.25, and at t = 0.8 both give 0.875.
            return 1.25f * ( 0.5f * E + ( t - E ) );
        }

        // Where the shot is and which way it is looking and how wide the lens is; done is how far
        // through it is, 0 for the first frame and 1 for the last.
        public void At( float done, out Vector3 at, out Quaternion aim, out float lens )
        {
            int n = Points.Count;
            // With one point there is no segment to blend. The code below needs two or more
            // points.
            if ( n == 1 )
            {
                at   = Points[0].At;
                aim  = Points[0].Aim;
                lens = Points[0].Lens;
                return;
            }
            // Ease keeps the result in 0 to 1, so f runs from 0 to n - 1. For example, with four
            // points and done 0.5, Ease gives 0.5, f is 1.5, and the shot is halfway between
            // points 1 and 2.
            float f = Ease( Mathf.Clamp01( done ) ) * ( n - 1 );
            // At the very end f equals n - 1. Capping i keeps the last segment in use with u = 1,
            // so it never reads past the last point.
            int i = Mathf.Min( ( int ) f, n - 2 );
            float u = Mathf.Clamp01( f - i );

            Point si = Points[i], sj = Points[i + 1];
            Point sp = i > 0     ? Points[i - 1] : null;
            Point sq = i + 2 < n ? Points[i + 2] : null;

            // Where it is: along a spline through every point, with the missing neighbours at
            // either end mirrored from the points beside them.
            at = Spline(
                sp != null ? sp.At : 2f * si.At - sj.At,
                si.At, sj.At,
                sq != null ? sq.At : 2f * sj.At - si.At, u );

            // Aims are blended relative to each point's line of sight to the origin. A camera that
            // keeps the origin centred therefore still does so between points.
            Quaternion ri = Against( si ), rj = Against( sj );
            Quaternion rp = sp != null ? Against( sp ) : ri;
            Quaternion rq = sq != null ? Against( sq ) : rj;
            Vector3 fi = ri * Vector3.forward, fj = rj * Vector3.forward;
            Vector3 ui = ri * Vector3.up,      uj = rj * Vector3.up;
            // At the ends the missing neighbour's vectors are mirrored, as 2a - b, and are not
            // unit length. Only the spline result is normalized.
            Vector3 fp = sp != null ? rp * Vector3.forward : 2f * fi - fj;
            Vector3 fq = sq != null ? rq * Vector3.forward : 2f * fj - fi;
            Vector3 up = sp != null ? rp * Vector3.up : 2f * ui - uj;
            Vector3 uq = sq != null ? rq * Vector3.up : 2f * uj - ui;

            Vector3 forward = Spline( fp, fi, fj, fq, u );
            Vector3 upward = Spline( up, ui, uj, uq, u );
            // If the blended forward vectors cancel out, the aim falls back to a plain slerp
            // between the two points.
            Quaternion relative = forward.sqrMagnitude > 1e-8f
                ? Quaternion.LookRotation( forward.normalized,
                                           upward.sqrMagnitude > 1e-8f ? upward.normalized : ui )
                : Quaternion.Slerp( ri, rj, u );

            // The blended relative aim is put back onto the line of sight from the blended
            // position, not from either point.
            aim = Looking( at ) * relative;

            // The lens is interpolated along its log, and held between the two points' own
            // values so nothing looks wider or narrower than either of them.
            float pj = Mathf.Log( si.Lens ), pk = Mathf.Log( sj.Lens );
            float pp = sp != null ? Mathf.Log( sp.Lens ) : 2f * pj - pk;
            float pq = sq != null ? Mathf.Log( sq.Lens ) : 2f * pk - pj;
            float blended = Hermite( pp, pj, pk, pq, u );
            // Taking the log needs a positive lens. Read only admits points whose lens is above
            // zero.
            lens = Mathf.Exp( Mathf.Clamp( blended, Mathf.Min( pj, pk ), Mathf.Max( pj, pk ) ) );
        }

        // A centripetal Catmull-Rom spline between b and c, with a and d as the neighbours.
        private static Vector3 Spline( Vector3 a, Vector3 b, Vector3 c, Vector3 d, float u )
        {
            float ua = 0f;
            float ub = ua + Knot( a, b );
            float uc = ub + Knot( b, c );
            float ud = uc + Knot( c, d );
            // u from 0 to 1 is mapped onto the knot span between b and c.
            float us = Mathf.Lerp( ub, uc, u );
            Vector3 a1 = Mix( a, b, ua, ub, us );
            Vector3 b1 = Mix( b, c, ub, uc, us );
            Vector3 c1 = Mix( c, d, uc, ud, us );
            Vector3 a2 = Mix( a1, b1, ua, uc, us );
            Vector3 b2 = Mix( b1, c1, ub, ud, us );
            return Mix( a2, b2, ub, uc, us );
        }

        // The step between two control points: the square root of their distance, kept away
        // from zero.
        private static float Knot( Vector3 p, Vector3 q )
        {
            // The 0.001 floor keeps Mix from dividing by zero when two control points coincide.
            return Mathf.Max( Mathf.Sqrt( ( q - p ).magnitude ), 0.001f );
        }

        private static Vector3 Mix( Vector3 p, Vector3 q, float tp, float tq, float t )
        {
            return ( ( tq - t ) / ( tq - tp ) ) * p + ( ( t - tp ) / ( tq - tp ) ) * q;
        }

        private static float Hermite( float a, float b, float c, float d, float u )
        {
            // These tangents are half the difference of the neighbours, as in a uniform
            // Catmull-Rom spline over the log lens.
            float ta = 0.5f * ( c - a );
            float tb = 0.5f * ( d - b );
            float u2 = u * u, u3 = u2 * u;
            return ( 2f * u3 - 3f * u2 + 1f ) * b + ( u3 - 2f * u2 + u ) * ta
                 + ( -2f * u3 + 3f * u2 ) * c       + ( u3 - u2 ) * tb;
        }

        // The path's points, with the turn they are held to, as text: the turn and each point
        // separated by ';', and each point's numbers separated by ',' (its position, then its
        // angle, then its lens).  A reader skips points it cannot take, drops all of them when
        // the text cannot be read, and stops at the most a path can hold.
        public string Write()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append( ( ( int ) Turns ).ToString( Plain ) );
            foreach ( Point p in Points )
            {
                sb.Append( ';' );
                // Positions are rounded to 3 decimals, aims to 5 and lens to 2, so a shot that is
                // read back differs slightly from the one written.
                sb.Append( p.At.x.ToString( "0.###", Plain ) ).Append( ',' )
                  .Append( p.At.y.ToString( "0.###", Plain ) ).Append( ',' )
                  .Append( p.At.z.ToString( "0.###", Plain ) ).Append( ',' );
                sb.Append( p.Aim.x.ToString( "0.#####", Plain ) ).Append( ',' )
                  .Append( p.Aim.y.ToString( "0.#####", Plain ) ).Append( ',' )
                  .Append( p.Aim.z.ToString( "0.#####", Plain ) ).Append( ',' )
                  .Append( p.Aim.w.ToString( "0.#####", Plain ) ).Append( ',' );
                sb.Append( p.Lens.ToString( "0.##", Plain ) );
            }
            return sb.ToString();
        }

        public void Read( string text )
        {
            // Clearing first means null or empty text leaves an empty path that turns by north.
            Points.Clear();
            Turns = Turn.North;
            if ( string.IsNullOrEmpty( text ) )
                return;
            try
            {
                string[] blocks = text.Split( ';' );
                int kept = int.Parse( blocks[0], Plain );
                // A turn number outside 0 to 3 falls back to north rather than failing.
                Turns = kept >= 0 && kept <= 3 ? ( Turn ) kept : Turn.North;
                for ( int i = 1; i < blocks.Length && Points.Count < Most; i++ )
                {
                    string[] parts = blocks[i].Split( ',' );
                    // Blocks with fewer than eight numbers are skipped, and numbers past the
                    // eighth are ignored.
                    if ( parts.Length < 8 )
                        continue;
                    float[] v = new float[8];
                    for ( int j = 0; j < 8; j++ )
                        v[j] = float.Parse( parts[j], NumberStyles.Float, Plain );
                    Quaternion q = new Quaternion( v[3], v[4], v[5], v[6] );
                    float m = Mathf.Sqrt( q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w );
                    // These checks are written as !( x > y ) so that NaN also fails them. The aim
                    // is then scaled back to unit length.
                    if ( !( m > 0.5f ) || float.IsNaN( v[0] + v[1] + v[2] ) || !( v[7] > 0f ) )
                        continue;
                    Points.Add( new Point
                    {
                        At   = new Vector3( v[0], v[1], v[2] ),
                        Aim  = new Quaternion( q.x / m, q.y / m, q.z / m, q.w / m ),
                        Lens = v[7],
                    } );
                }
            }
            catch ( Exception )
            {
                // Any parse failure drops every point, but a turn already read stays set.
                Points.Clear();
            }
        }

        // A key name derived from the craft's name, with anything other than ASCII letters and
        // digits replaced by '_', and no longer than 64 characters.
        public static string KeyFor( string craft )
        {
            StringBuilder sb = new StringBuilder( "path_" );
            string c = craft ?? "";
            // The "path_" prefix counts toward the 64 characters, leaving at most 59 from the
            // craft name. For example, "Mün Lander 2" becomes "path_M_n_Lander_2", and null gives
            // "path_".
            for ( int i = 0; i < c.Length && sb.Length < 64; i++ )
            {
                char ch = c[i];
                // char.IsLetterOrDigit accepts non-ASCII letters, so the check below 128 is what
                // limits the key to ASCII.
                sb.Append( ch < 128 && char.IsLetterOrDigit( ch ) ? ch : '_' );
            }
            return sb.ToString();
        }
    }
}
