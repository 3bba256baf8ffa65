// Stand-in for the [ProtoIgnoreAll] marker the scenario scripts carry (protobuf-net has no such attribute): marks a class whose members protobuf should skip.
using System;

namespace ProtoBuf
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public sealed class ProtoIgnoreAllAttribute : Attribute { }
}
