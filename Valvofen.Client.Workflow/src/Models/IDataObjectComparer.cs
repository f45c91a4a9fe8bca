/*
 * Lets collections and LINQ treat IDataObject instances as equal when their Id values match,
 * hashing by the same Id.
 */
using System.Collections.Generic;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models
{
    public class IDataObjectComparer : IEqualityComparer<IDataObject>
    {
        public bool Equals(IDataObject x, IDataObject y)
        {
            return x?.Id.Equals(y?.Id) ?? false;
        }

        public int GetHashCode(IDataObject obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
