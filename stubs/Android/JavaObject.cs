// Stand-in for Java.Lang.Object: the base of the classes Android calls back.
namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() => GC.SuppressFinalize(this);
    }
}
