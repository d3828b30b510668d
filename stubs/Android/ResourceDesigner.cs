// Stand-in for the resource-id class an Android build generates (_Microsoft.Android.Resource.Designer): this host
// packages no Android resources, so it holds no ids.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
    }
}
