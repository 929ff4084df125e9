// A small working replacement of the Keystone mod (a settings-page library that cannot be had here): the lens effect
// and the film it hands out, which keep what they were last given (there is no renderer to draw it here), and the
// camera's motion, which has nothing to hold here: no floating origin, no motion between a frame and its drawing.
using UnityEngine;

namespace Keystone
{
    // What a lens effect is asked to draw.
    public struct Look
    {
        public float focal, sensorHigh, stop, focus, open, grain, corners, fringe, bend, grainDark;
        public int blur;
    }

    public interface ILens
    {
        string Name { get; }
        void Use(Camera camera, Look look);
        void Off();
    }

    public static class Lens
    {
        public static OwnLens Own { get; } = new OwnLens();
        public static ILens Best => Own;
        public static string WhyNot => "";
    }

    // Keystone's own lens: it keeps the camera and look it was last given, and lets go on Off.
    public sealed class OwnLens : ILens
    {
        public string Name => "Keystone's own lens";
        public Camera Camera { get; private set; }
        public Look? Given { get; private set; }

        public void Use(Camera camera, Look look) { Camera = camera; Given = look; }
        public void Off() { Camera = null; Given = null; }
    }

    public struct Grade
    {
        public float exposure;
        public bool byHand;
        public static Grade None => new Grade();
    }

    // The film: it keeps the grade asked for, and who asked.
    public sealed class Film
    {
        public static Film Best { get; } = new Film();
        public static string WhyNot => "";
        public string Who { get; private set; }
        public Grade? Asked { get; private set; }

        public static void Ask(string who, Grade grade) { Best.Who = who; Best.Asked = grade; }
    }

    public static class Motion
    {
        public static bool Now => true;
        public static void KeepCamera() { }
        public static Vector3 CarryWith(Vessel on, Vector3 at) => at;
        public static Quaternion TurnWith(Vessel on, Quaternion turn) => turn;
    }
}
