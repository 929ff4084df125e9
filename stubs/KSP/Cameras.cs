// A plain stand-in for the game's own assembly (Assembly-CSharp.dll cannot be had here): the flight camera, which
// places itself behind the active ship as it is made and each frame while its update is active, the camera manager,
// and the cockpit's camera and space.
using UnityEngine;

public class FlightCamera : MonoBehaviour
{
    public enum Modes { AUTO, FREE, ORBITAL, CHASE, LOCKED }

    public static FlightCamera fetch;
    public Camera mainCamera;
    public Camera[] cameras;
    public Modes mode = Modes.AUTO, autoMode = Modes.FREE;
    public float fovMin = 5f, fovMax = 110f;
    public float camHdg, camPitch = 0.1f, Distance = 30f;
    public float FieldOfView { get; private set; } = 60f;
    public bool updateActive { get; private set; } = true;

    // Put in its place as the scene is built.
    void Awake()
    {
        fetch = this;
        LateUpdate();
    }

    public void SetFoV(float angle)
    {
        FieldOfView = angle;
        foreach (var camera in cameras) camera.fieldOfView = angle;
    }

    public void DeactivateUpdate() => updateActive = false;
    public void ActivateUpdate() => updateActive = true;

    // Behind the active ship, at its heading and pitch from the local north and the horizon, looking at it.
    void LateUpdate()
    {
        var ship = FlightGlobals.ActiveVessel;
        if (!updateActive || ship == null || ship.mainBody == null) return;
        Vector3d up = (ship.CoMD - ship.mainBody.position).normalized;
        Vector3d north = Vector3d.Exclude(up, ship.mainBody.transform.up).normalized;
        Vector3d east = Vector3d.Cross(up, north);
        Vector3d level = north * Mathf.Cos(camHdg) + east * Mathf.Sin(camHdg);
        Vector3 off = (Vector3)((-level * Mathf.Cos(camPitch) + up * Mathf.Sin(camPitch)) * Distance);
        transform.position = ship.CoM + off;
        transform.rotation = Quaternion.LookRotation(-off, (Vector3)up);
    }
}

public class CameraManager : MonoBehaviour
{
    public enum CameraMode { Flight, IVA, Internal }

    public static CameraManager Instance;
    public CameraMode currentCameraMode = CameraMode.Flight;
    public float existingFlightFoV;

    void Awake() => Instance = this;
}

public class InternalCamera : MonoBehaviour
{
    public static InternalCamera Instance;
    void Awake() => Instance = this;
}

public class InternalSpace : MonoBehaviour
{
    public static InternalSpace Instance;
    void Awake() => Instance = this;
}

public class InternalProp : MonoBehaviour { }
