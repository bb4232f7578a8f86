/*
 * Holds a fixed catalogue of Live for Speed track layouts, each pairing a short code with a venue
 * name, a layout name and a length. LFSTrackInfo is a plain settable record. GetTracks is the only
 * place entries are created, and it builds them afresh on each enumeration, so callers can look up
 * readable details by code.
 */
using System.Collections.Generic;

namespace LFSReader
{
    public class LFSTrackInfo
    {
        /// <summary>
        /// Leaves every property at its default: null strings and a Length of 0.
        /// </summary>
        public LFSTrackInfo()
        {
        }

        /// <summary>
        /// Stores the four values as given, with no checks.
        /// </summary>
        public LFSTrackInfo(string code, string name, string config, double length)
        {
            Code = code;
            Name = name;
            Config = config;
            Length = length;
        }

        /// <summary>
        /// Codes are venue letters followed by a layout number and are not a fixed length (for
        /// example RO1 and RO10), so a prefix match on RO1 would also hit RO10 and RO11.
        /// </summary>
        public string Code { get; set; }

        public string Name { get; set; }

        public string Config { get; set; }

        /// <summary>
        /// Length is 0 for several layouts in this list, such as the car parks, Autocross and Skid
        /// Pad, so any caller that divides by it or uses it as a lap distance must handle zero.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// This is an iterator method, so nothing is built until the result is enumerated. Each
        /// enumeration creates new instances in the listed order, so changes made to a returned
        /// object do not carry over to the next call. Every Code is unique in the list, while Name
        /// repeats for each layout at a venue.
        /// </summary>
        public static IEnumerable<LFSTrackInfo> GetTracks()
        {
            yield return new LFSTrackInfo("BL1", "Blackwood", "GP Track", 3297);
            yield return new LFSTrackInfo("BL2", "Blackwood", "Historic", 3294);
            yield return new LFSTrackInfo("BL3", "Blackwood", "Rallycross", 1838);
            yield return new LFSTrackInfo("BL4", "Blackwood", "Car Park", 0);
            yield return new LFSTrackInfo("SO1", "South City", "Classic", 2033);
            yield return new LFSTrackInfo("SO2", "South City", "Sprint Track 1", 2048);
            yield return new LFSTrackInfo("SO3", "South City", "Sprint Track 2", 1334);
            yield return new LFSTrackInfo("SO4", "South City", "City Long", 4029);
            yield return new LFSTrackInfo("SO5", "South City", "Town Course", 3146);
            yield return new LFSTrackInfo("SO6", "South City", "Chicane Route", 2917);
            yield return new LFSTrackInfo("FE1", "Fern Bay", "Club", 1584);
            yield return new LFSTrackInfo("FE2", "Fern Bay", "Green", 3086);
            yield return new LFSTrackInfo("FE3", "Fern Bay", "Gold", 3514);
            yield return new LFSTrackInfo("FE4", "Fern Bay", "Black", 6559);
            yield return new LFSTrackInfo("FE5", "Fern Bay", "Rallycross", 2018);
            yield return new LFSTrackInfo("FE6", "Fern Bay", "Rallycross Green", 745);
            yield return new LFSTrackInfo("AU1", "Autocross", "Autocross", 0);
            yield return new LFSTrackInfo("AU2", "Autocross", "Skid Pad", 0);
            yield return new LFSTrackInfo("AU3", "Autocross", "Drag Strip", 402);
            yield return new LFSTrackInfo("AU4", "Autocross", "Eight Lane Drag", 402);
            yield return new LFSTrackInfo("KY1", "Kyoto Ring", "Oval", 2980);
            yield return new LFSTrackInfo("KY2", "Kyoto Ring", "National", 5138);
            yield return new LFSTrackInfo("KY3", "Kyoto Ring", "GP Long", 7377);
            yield return new LFSTrackInfo("WE1", "West Hill", "National", 4396);
            yield return new LFSTrackInfo("WE2", "West Hill", "International", 5750);
            yield return new LFSTrackInfo("WE3", "West Hill", "Car Park", 0);
            yield return new LFSTrackInfo("WE4", "West Hill", "Karting", 483);
            yield return new LFSTrackInfo("WE5", "West Hill", "Karting National", 1316);
            yield return new LFSTrackInfo("AS1", "Aston", "Cadet", 1870);
            yield return new LFSTrackInfo("AS2", "Aston", "Aston Club", 3077);
            yield return new LFSTrackInfo("AS3", "Aston", "Aston National", 5602);
            yield return new LFSTrackInfo("AS4", "Aston", "Aston Historic", 8089);
            yield return new LFSTrackInfo("AS5", "Aston", "Aston Grand Prix", 8802);
            yield return new LFSTrackInfo("AS6", "Aston", "Aston Grand Touring", 8002);
            yield return new LFSTrackInfo("AS7", "Aston", "Aston North", 5168);
            yield return new LFSTrackInfo("RO1", "Rockingham", "ISSC", 3097);
            yield return new LFSTrackInfo("RO2", "Rockingham", "National", 2697);
            yield return new LFSTrackInfo("RO3", "Rockingham", "Oval", 2363);
            yield return new LFSTrackInfo("RO4", "Rockingham", "ISSC Long", 3253);
            yield return new LFSTrackInfo("RO5", "Rockingham", "Lake", 1046);
            yield return new LFSTrackInfo("RO6", "Rockingham", "Handling", 1559);
            yield return new LFSTrackInfo("RO7", "Rockingham", "International", 3874);
            yield return new LFSTrackInfo("RO8", "Rockingham", "Historic", 3565);
            yield return new LFSTrackInfo("RO9", "Rockingham", "Historic Short", 2197);
            // The two-digit codes come last; the order is the listing order, not a sort by code
            // text.
            yield return new LFSTrackInfo("RO10", "Rockingham", "International Long", 4056);
            yield return new LFSTrackInfo("RO11", "Rockingham", "Sportscar", 2693);
        }
    }
}
