// Stand-in for the Java interop base types of Android's bindings (Java.Lang, Java.Lang.Reflect, Java.Util).
using System.Reflection;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>The object's Java class: its .NET type, looked up by Java method name through reflection.</summary>
        public Class Class => new Class(GetType());

        public static implicit operator Object(int value) => new Integer(value);

        public virtual void Dispose() { }
    }

    public sealed class Class : Object
    {
        internal readonly Type Type;

        internal Class(Type type) => Type = type;

        /// <summary>Finds a method by its Java name (camelCase), hidden ones too, with these parameter types.</summary>
        public Reflect.Method? GetMethod(string name, params Class[]? parameterTypes)
        {
            var types = (parameterTypes ?? []).Select(c => c.Type).ToArray();
            var method = Type.GetMethod(char.ToUpperInvariant(name[0]) + name[1..],
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, types);
            return method == null ? throw new NoSuchMethodException(name) : new Reflect.Method(method);
        }
    }

    public sealed class Integer(int value) : Object
    {
        /// <summary>The class of the primitive int.</summary>
        public static Class Type { get; } = new Class(typeof(int));

        public int IntValue() => value;
    }

    public class NoSuchMethodException(string name) : System.Exception(name) { }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo method;

        internal Method(MethodInfo method) => this.method = method;

        public Java.Lang.Object? Invoke(Java.Lang.Object? obj, params Java.Lang.Object?[]? args)
        {
            var values = (args ?? []).Select(a => a is Java.Lang.Integer i ? i.IntValue() : (object?)a).ToArray();
            try { return (Java.Lang.Object?)method.Invoke(obj, values); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value) => this.value = value;

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override bool Equals(object? obj) => obj is UUID u && u.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }
}
