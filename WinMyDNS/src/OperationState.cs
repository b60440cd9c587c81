/*
 * Mutable status holder; Started and Updated each read DateTime.Now separately at construction, so
 * they can differ slightly.
 */
using System;
namespace WinMyDNS {
    public class OperationState {
        public string Message = "";
        public long Elapsed = 0;
        public bool Enabled = false;
        public DateTime Started = DateTime.Now;
        public DateTime Updated = DateTime.Now;
    }
}
