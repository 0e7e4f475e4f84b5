// Stand-in for the Cinemachine package: the two types that the vendored camera interfaces name,
// empty, since nothing in the project implements or calls those interfaces.
namespace Cinemachine
{
    public struct CameraState { }

    public sealed class CinemachineCore
    {
        public enum Stage { }
    }
}
