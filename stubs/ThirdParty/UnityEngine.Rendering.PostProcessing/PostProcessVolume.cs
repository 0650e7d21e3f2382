// Stand-in for Unity Post Processing v2's PostProcessVolume: holds the profile of effects that applies around it; drawing is not rebuilt.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        PostProcessProfile instance;

        // This volume's own profile, made on first use.
        public PostProcessProfile profile
        {
            get
            {
                // Starts empty, unlike the library, which copies a shared profile.
                if (instance == null)
                    instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                return instance;
            }
        }
    }
}
