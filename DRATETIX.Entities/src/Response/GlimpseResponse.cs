/*
 * GlimpseResponse nests, per vObjectId, a list of GlimpseInfo time windows, each with a user
 * count; both lists start empty, so callers can append without null checks.
 */
using System;
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class GlimpseResponse
    {
        public List<GlimpseData> GlimpseDataList { get; set; } = new List<GlimpseData>();
    }

    public class GlimpseData
    {
        public int vObjectId { get; set; }
        public List<GlimpseInfo> GlimpseInfoList { get; set; } = new List<GlimpseInfo>();
    }

    public class GlimpseInfo
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int UserCount { get; set; }
    }
}
