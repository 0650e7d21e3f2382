// Stand-in for Unity's AssetBundleCreateRequest (UnityEngine): the finished load of an AssetBundle.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) : base(true)
        {
            assetBundle = bundle;
        }

        public AssetBundle assetBundle { get; }
    }
}
