// A plain stand-in for the game's own assembly (Assembly-CSharp.dll cannot be had here): craft and their parts, as
// the host builds and moves them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum VesselType { Debris, Ship, Flag }
public enum PartStates { IDLE, DEAD }

// A craft: a behaviour on its root part's object.
public class Vessel : MonoBehaviour, ITargetable
{
    public enum Situations { LANDED = 1, SPLASHED = 2, PRELAUNCH = 4, FLYING = 8, ORBITING = 32, ESCAPING = 64 }
    public enum State { ACTIVE, DEAD }

    public readonly List<Part> parts = new List<Part>();
    public CelestialBody mainBody;
    public Situations situation = Situations.PRELAUNCH;
    public State state = State.ACTIVE;
    public VesselType vesselType = VesselType.Ship;
    public bool loaded = true;
    public string vesselName = "";
    public double missionTime;
    public Vector3d srf_velocity;
    public Orbit orbit = new Orbit();
    // Its charge, for GetConnectedResourceTotals.
    public double charge, chargeCapacity;

    public Transform ReferenceTransform => transform;
    /// <summary>
    /// A plain average of the non-null parts' positions, or the root's position when none remain;
    /// the game's own centre of mass weights each part by its mass.
    /// </summary>
    public Vector3 CoM
    {
        get
        {
            var alive = parts.Where(p => p != null).ToList();
            if (alive.Count == 0) return transform.position;
            return alive.Aggregate(Vector3.zero, (sum, p) => sum + p.transform.position) / alive.Count;
        }
    }
    public Vector3d CoMD => CoM;
    public double altitude => mainBody.GetAltitude(CoMD);
    public double radarAltitude => altitude;
    public double srfSpeed => srf_velocity.magnitude;
    public bool LandedOrSplashed => situation == Situations.LANDED || situation == Situations.SPLASHED || situation == Situations.PRELAUNCH;

    public string GetDisplayName() => vesselName;

    /// <summary>
    /// Returns the two charge fields for the electricity id and zero for every other resource,
    /// ignoring pulling; the game instead sums the resource over the craft's parts.
    /// </summary>
    public void GetConnectedResourceTotals(int id, out double amount, out double maxAmount, bool pulling)
    {
        amount = id == PartResourceLibrary.ElectricityHashcode ? charge : 0;
        maxAmount = id == PartResourceLibrary.ElectricityHashcode ? chargeCapacity : 0;
    }

    public Transform GetTransform() => transform;
    public Vessel GetVessel() => this;
    public string GetName() => vesselName;
}

public class AvailablePart
{
    public string title;
}

public class Part : MonoBehaviour
{
    public Vessel vessel;
    public AvailablePart partInfo;
    public PartStates State = PartStates.IDLE;
    public readonly PartModuleList Modules = new PartModuleList();
}

public class PartModuleList : IEnumerable<PartModule>
{
    readonly List<PartModule> modules = new List<PartModule>();
    public int Count => modules.Count;
    public PartModule this[int i] => modules[i];
    public void Add(PartModule module) => modules.Add(module);
    public IEnumerator<PartModule> GetEnumerator() => modules.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class PartModule : MonoBehaviour
{
    public Part part;
}

public class ModuleEngines : PartModule
{
    public float finalThrust;
}

public class ModuleLight : PartModule
{
    public List<Light> lights = new List<Light>();
}

public class ModuleDockingNode : PartModule, ITargetable
{
    public Transform GetTransform() => transform;
    public Vessel GetVessel() => part != null ? part.vessel : null;
    public string GetName() => "docking port";
}
