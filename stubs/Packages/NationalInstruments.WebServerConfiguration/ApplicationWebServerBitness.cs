// Stands in for ApplicationWebServerBitness of the NI WebServerConfiguration package. The app spells the values
// both ways, so each pair names one value.
namespace NationalInstruments.WebServerConfiguration
{
    public enum ApplicationWebServerBitness
    {
        Web32,
        Web64,
        ThirtyTwoBit = Web32,
        SixtyFourBit = Web64,
    }
}
