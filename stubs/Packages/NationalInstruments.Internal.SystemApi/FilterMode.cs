// Stands in for FilterMode of the NI System API package (NationalInstruments.Internal.SystemApi).
namespace NationalInstruments.Internal.SystemApi
{
    public enum FilterMode
    {
        /// <summary>An item matches when it holds every property of the filter with an equal value.</summary>
        MatchAttributes,
    }
}
