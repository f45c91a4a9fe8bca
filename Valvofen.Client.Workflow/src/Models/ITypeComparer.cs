/*
 * Lets collections and LINQ treat IType instances as equal when their Id values match, hashing by
 * the same Id.
 */
using System.Collections.Generic;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models
{
    public class ITypeComparer : IEqualityComparer<IType>
    {
        public bool Equals(IType x, IType y)
        {
            return x?.Id.Equals(y?.Id) ?? false;
        }

        public int GetHashCode(IType obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
