// Stand-in for the Java interop base types of Android's bindings.
namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
    }
}
