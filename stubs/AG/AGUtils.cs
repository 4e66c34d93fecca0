// Stand-in for the AG library (the porting framework): AGUtils, synchronous loads through Addressables.
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

public static class AGUtils
{
    public static T LoadAddressablesAssetSync<T>(string key)
    {
        return Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
    }

    public static IList<T> LoadAddressablesAssetsSync<T>(string label)
    {
        return Addressables.LoadAssetsAsync<T>(label, null).WaitForCompletion();
    }
}
