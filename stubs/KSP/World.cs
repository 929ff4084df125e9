// A plain stand-in for the game's own assembly (Assembly-CSharp.dll cannot be had here): vectors in doubles, worlds
// as spheres with their latitude, longitude and altitude worked out for real, orbits from state vectors moved on
// plainly, the sun and universal time, the launch pad and the flight's globals.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Vector3d
{
    public double x, y, z;
    public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3d zero => new Vector3d(0, 0, 0);
    public double magnitude => Math.Sqrt(x * x + y * y + z * z);
    public Vector3d normalized { get { double m = magnitude; return m > 1e-12 ? this / m : zero; } }
    // The game's orbits take their vectors with y and z swapped.
    public Vector3d xzy => new Vector3d(x, z, y);

    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3d operator -(Vector3d a) => new Vector3d(-a.x, -a.y, -a.z);
    public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a.x * d, a.y * d, a.z * d);
    public static Vector3d operator *(double d, Vector3d a) => a * d;
    public static Vector3d operator /(Vector3d a, double d) => new Vector3d(a.x / d, a.y / d, a.z / d);
    public static implicit operator Vector3d(Vector3 v) => new Vector3d(v.x, v.y, v.z);
    public static explicit operator Vector3(Vector3d v) => new Vector3((float)v.x, (float)v.y, (float)v.z);

    public static double Dot(Vector3d a, Vector3d b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3d Cross(Vector3d a, Vector3d b)
        => new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    // fromThat without its part along excludeThis.
    public static Vector3d Exclude(Vector3d excludeThis, Vector3d fromThat)
    {
        double n = Dot(excludeThis, excludeThis);
        return n < 1e-24 ? fromThat : fromThat - excludeThis * (Dot(fromThat, excludeThis) / n);
    }
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

public interface ITargetable
{
    Transform GetTransform();
    Vessel GetVessel();
    string GetName();
}

// A world: a sphere round its position, its axis its transform's up and its nought meridian its transform's forward;
// the ground at sea level everywhere.
public class CelestialBody : MonoBehaviour, ITargetable
{
    public string bodyName = "";
    public Vector3d position;
    public double Radius, gravParameter, atmosphereDepth;
    public bool atmosphere, ocean, isHomeWorld;

    Vector3d North => (Vector3d)transform.up;
    Vector3d Meridian => (Vector3d)transform.forward;
    Vector3d East => Vector3d.Cross(Meridian, North);

    public double GetLatitude(Vector3d at, bool worldSpace)
        => Math.Asin(Math.Max(-1, Math.Min(1, Vector3d.Dot((at - position).normalized, North)))) * 180 / Math.PI;

    public double GetLongitude(Vector3d at, bool worldSpace)
    {
        Vector3d p = at - position;
        return Math.Atan2(Vector3d.Dot(p, East), Vector3d.Dot(p, Meridian)) * 180 / Math.PI;
    }

    public double GetAltitude(Vector3d at) => (at - position).magnitude - Radius;

    public double TerrainAltitude(double latitude, double longitude, bool allowNegative) => 0;

    public Vector3d GetWorldSurfacePosition(double latitude, double longitude, double altitude)
    {
        double lat = latitude * Math.PI / 180, lon = longitude * Math.PI / 180;
        Vector3d way = Meridian * (Math.Cos(lat) * Math.Cos(lon)) + East * (Math.Cos(lat) * Math.Sin(lon)) + North * Math.Sin(lat);
        return position + way * (Radius + altitude);
    }

    public Transform GetTransform() => transform;
    public Vessel GetVessel() => null;
    public string GetName() => bodyName;
}

// An orbit from state vectors round its world: its shape worked out from them, and moved on plainly, in a straight
// line at its velocity.
public class Orbit
{
    public double semiMajorAxis, eccentricity;
    CelestialBody body;
    Vector3d at, speed;
    double epoch;

    public void UpdateFromStateVectors(Vector3d pos, Vector3d vel, CelestialBody refBody, double UT)
    {
        body = refBody;
        at = pos.xzy;
        speed = vel.xzy;
        epoch = UT;
        double r = at.magnitude, v2 = Vector3d.Dot(speed, speed), mu = refBody.gravParameter;
        semiMajorAxis = 1 / (2 / r - v2 / mu);
        Vector3d e = (at * (v2 - mu / r) - speed * Vector3d.Dot(at, speed)) / mu;
        eccentricity = e.magnitude;
    }

    public Vector3d getPositionAtUT(double UT) => body.position + at + speed * (UT - epoch);
    public Vector3d getOrbitalVelocityAtUT(double UT) => speed.xzy;
    public Vector3d GetOrbitNormal() => Vector3d.Cross(at.xzy, speed.xzy).normalized;
}

public class Planetarium
{
    public static Planetarium fetch;
    public static double UT;
    public CelestialBody Sun;

    public static double GetUniversalTime() => UT;
}

public class PSystemSetup
{
    public static PSystemSetup Instance;
    public SpaceCenterFacility[] SpaceCenterFacilityLaunchSites;

    public class SpaceCenterFacility
    {
        public string name;
        public CelestialBody hostBody;
        public SpawnPoint[] spawnPoints;

        public class SpawnPoint
        {
            public string name;
            public double latitude, longitude, altitude;
            public bool latlonaltSet;

            public void SetSpawnPointLatLonAlt() => latlonaltSet = true;
        }
    }
}

public class FlightGlobals
{
    public static FlightGlobals fetch;
    public static Vessel ActiveVessel;
    public static readonly List<Vessel> VesselsLoaded = new List<Vessel>();
    public static CelestialBody currentMainBody;
    public ITargetable VesselTarget;

    public static Vector3d getUpAxis(CelestialBody body, Vector3d position) => (position - body.position).normalized;
}
