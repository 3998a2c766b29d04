// Stand-in for MadNetworking.Networking: only the HTTPMethod type that GameRequestData names.
namespace MadNetworking.Networking
{
    public enum HTTPMethod { GET, POST }
}
