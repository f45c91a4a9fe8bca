/*
 * Wraps an SDK person so that equality and hashing use the person Id and sorting uses the shown
 * name. ToString shows the display name, or the actual name when the display name is blank.
 * CompareTo compares those strings, so a null other sorts first and anything that is not a Person
 * counts as null.
 */
using System;
using Ascon.Pilot.SDK;
namespace Valvofen.Client.Workflow.Models
{
    public class Person : IEquatable<Person>, IComparable<Person>, IComparable
    {
        public IPerson OriginalObject { get; }
        
        /// <summary>
        /// Both Equals and GetHashCode rely on this Id, which keeps hash-based lookups and IndexOf
        /// in line with each other.
        /// </summary>
        public int Id => OriginalObject.Id;
        public string DisplayName => OriginalObject.DisplayName;
        public string ActualName => OriginalObject.ActualName;

        public Person(IPerson person)
        {
            OriginalObject = person;
        }

        #region IEquatable

        /// <inheritdoc />
        public bool Equals(Person other) => other?.Id.Equals(Id) ?? false;
        
        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as Person);

        #endregion

        #region IComparable

        /// <inheritdoc />
        public override string ToString() 
            => string.IsNullOrWhiteSpace(DisplayName) ? ActualName : DisplayName;

        /// <inheritdoc />
        public override int GetHashCode() => Id;

        /// <inheritdoc />
        public int CompareTo(object obj) => CompareTo(obj as Person);

        /// <inheritdoc />
        public int CompareTo(Person other) => ToString().CompareTo(other?.ToString());

        #endregion
    }
}
