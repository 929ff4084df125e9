/*
 * Calls Bodies.Setup once when the main menu first loads, then destroys its own game object.
 */
namespace CineCamera
{
    using UnityEngine;

    [KSPAddon(KSPAddon.Startup.MainMenu, true)]
    public sealed class BodiesAtStart : MonoBehaviour
    {
        private void Awake()
        {
            Bodies.Setup();

            Destroy(this.gameObject);
        }
    }
}
