/*
 * Identifies a lease holder by machine name and identifier. Two instances are equal when both
 * strings match, and hashing combines the same two fields. It is marked Serializable, as are the
 * Lease and command types that contain it.
 */
using System;

namespace Torrimex.Navsuite.LeaseManagement
{
    [Serializable]
    public class LeaseOwner
    {
        public readonly string MachineName;
        public readonly string Identifier;

        public LeaseOwner(string machineName, string identifier)
        {
            MachineName = machineName;
            Identifier = identifier;
        }
        
        public override bool Equals(object obj)
        {
            LeaseOwner rhs = obj as LeaseOwner;
            
            if (rhs == null)
            {
                return false;
            }
            
            // String == compares ordinally and case-sensitively, so owners differing only in case
            // are distinct.
            return rhs.Identifier == Identifier && 
                   rhs.MachineName == MachineName;
        }
        
        // We're overriding equals
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.BadPractice", "OverrideGetHashCodeIsNotOverridenRule")]
        public override int GetHashCode()
        {
            // Hashes the fields Equals compares, so equal owners hash alike.
            return HashCode.Combine(MachineName, Identifier);
        }
        
        public override string ToString()
        {
            return string.Format("LeaseOwner({0},{1})", MachineName, 
                Identifier);
        }
    }
}
