// Stand-in for Unity's engine (UnityEngine): filled in by the engine stand-in.
namespace UnityEngine { }
