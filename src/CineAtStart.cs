/*
 * Calls Cine.Setup once, as soon as the game starts, then destroys its own game object.
 */
namespace CineCamera
{
    using UnityEngine;

    [KSPAddon(KSPAddon.Startup.Instantly, true)]
    public sealed class CineAtStart : MonoBehaviour
    {
        private void Awake()
        {
            Cine.Setup();

            Destroy(this.gameObject);
        }
    }
}
