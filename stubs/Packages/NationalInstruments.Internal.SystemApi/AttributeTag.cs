// Stands in for AttributeTag of the NI System API package (NationalInstruments.Internal.SystemApi):
// the names of the system item properties the app filters on and reads.
namespace NationalInstruments.Internal.SystemApi
{
    public enum AttributeTag
    {
        ItemHasService,
        ServiceType0,
        DriverUserAlias0,
        SystemUserComment,
        ModelName,
        SystemDeviceClass,
        SerialNumber,
        ModelNumber,
        SystemBootDetails,
        TcpAddrIP0,
        OperatingSystemArch,
        OperatingSystemDesc,
    }
}
