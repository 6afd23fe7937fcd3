/*
 * One lock tour entry: a CrSch list starting empty, UsrID and AdaEn integers, ActDtTm and ExpDtTm
 * as unsigned 64-bit values, and Fnctn, PrimeCr, PrCrTyp, ScndCr and ScndCrTyp strings.
 */
using System;
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class SyderoLockTour
    {
        public List<int> CrSch { get; set; } = new List<int>();
        public int UsrID { get; set; }
        public int AdaEn { get; set; }
        public UInt64 ActDtTm { get; set; }
        public UInt64 ExpDtTm { get; set; }
        public string Fnctn { get; set; }
        public string PrimeCr { get; set; }
        public string PrCrTyp { get; set; }
        public string ScndCr { get; set; }
        public string ScndCrTyp { get; set; }
    }
}
