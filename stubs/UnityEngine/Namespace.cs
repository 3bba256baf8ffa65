// Stand-in for the Unity engine: the namespace that the scripts' `using UnityEngine;` names.
namespace UnityEngine
{
}
