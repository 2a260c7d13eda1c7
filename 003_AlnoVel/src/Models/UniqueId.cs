using System;
using System.Security.Cryptography;
using System.Text;

namespace AlnoVel.Models
{
	/// <summary>
	/// Used throughout the AlnoVel library to control uniqueness and comparisons.
	/// </summary>
	[Serializable]
	public readonly struct UniqueId : IEquatable<UniqueId>
	{
		/// <summary>
		/// A default generated <see cref="UniqueId"/> with all zeros.
		/// </summary>
		public static readonly UniqueId Empty = new UniqueId( Guid.Empty );

		/// <summary>
		/// A special <see cref="UniqueId"/> with all bits set (1).
		/// Used to represent an invalid state.
		/// </summary>
		public static readonly UniqueId Invalid = new UniqueId( "ffffffff-ffff-ffff-ffff-ffffffffffff" );

		/// <summary>
		/// The basic <see cref="System.Guid"/> value of the object.
		/// </summary>
		public Guid Value { get; }

		/// <summary>
		/// Empty is the all-zero Guid, and Invalid is the all-ones Guid.
		/// </summary>
		public bool IsInvalidOrEmpty => IsInvalid || IsEmpty;

		public bool IsInvalid => Value.Equals( Invalid.Value );

		public bool IsEmpty => Value.Equals( Empty.Value );

		public UniqueId( Guid value ) : this() => Value = value;

		/// <summary>
		/// A null or blank string gives Empty rather than throwing.
		/// </summary>
		public UniqueId( string uuid )
		{
			if( string.IsNullOrWhiteSpace( uuid ) )
			{
				Value = Guid.Empty;
			}
			else if( Guid.TryParse( uuid.ToLowerInvariant(), out Guid tempId ) )
			{
				Value = tempId;
			}
			else
			{
				throw new ArgumentException( $"Failure while parsing uuid parameter string.", nameof( uuid ) );
			}
		}

		public static bool operator ==( UniqueId id1, UniqueId id2 ) => id1.Equals( id2 );

		public static bool operator !=( UniqueId id1, UniqueId id2 ) => !id1.Equals( id2 );

		/// <summary>
		/// The comparison ignores case, which matches Guid strings in either letter case.
		/// </summary>
		public bool Equals( string other )
		{
			if( string.IsNullOrWhiteSpace( other ) )
			{
				return false;
			}

			return string.Equals( ToString(), other, StringComparison.OrdinalIgnoreCase );
		}

		public bool Equals( UniqueId other ) => Value.Equals( other.Value );

		public override bool Equals( object obj )
		{
			if( obj is UniqueId )
			{
				return Equals( ( UniqueId )obj );
			}
			return false;
		}

		public override int GetHashCode() => Value.GetHashCode();

		public override string ToString() => Value.ToString();

		public static bool IsValidUniqueId( string uuid ) => Guid.TryParse( uuid, out _ );
		
		public static bool TryParseUniqueId( string uuid, out UniqueId newId )
		{
			// Invalid is assigned first, so a failed parse leaves a recognisable marker in the out
			// value.
			newId = Invalid;

			if( Guid.TryParse( uuid, out Guid guid ) )
			{
				newId = new UniqueId( guid );
				return true;
			}
			else
			{
				return false;
			}
		}

		public static UniqueId Create() => new UniqueId( Guid.NewGuid() );


		/// <summary>
		/// Creates a Guid from a string, deterministically (ie, same name gives same uuid).
		/// </summary>
		/// <param name="name"></param>
		public static UniqueId FromNameDeterministic( string name )
		{
			// A null or empty name gives Empty, so it never matches the id of a real name.
			if( string.IsNullOrEmpty( name ) )
			{
				return Empty;
			}
			else
			{
				using var md5 = MD5.Create();
				var guid = new Guid( md5.ComputeHash( Encoding.Default.GetBytes( name ) ) );
				return new UniqueId( guid.ToString() );
			}
		}
	}
}
