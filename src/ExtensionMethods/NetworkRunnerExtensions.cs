using Fusion;
using Spells;

namespace ExtensionMethods
{
    public static class NetworkRunnerExtensions
    {
        /// <summary>
        /// Despawns the object once, after calling IBeforeDespawn on its components and children.
        /// </summary>
        public static void SafeDespawn(this NetworkRunner runner, NetworkObject networkObject)
        {
            if (networkObject == null || !networkObject.IsValid)
            {
                return;
            }

            foreach (IBeforeDespawn beforeDespawn in networkObject.GetComponentsInChildren<IBeforeDespawn>())
            {
                beforeDespawn.OnBeforeDespawn();
            }

            runner.Despawn(networkObject);
        }
    }
}
