using System;
using System.Data.Common;
using System.Security.Permissions;

namespace Sybase.Data.AseClient
{

	/// <summary>
	/// Sets a code access security (CAS) permission to help guard
	/// against a potential security exploit where a user's password 
	/// may be intercepted. Specifically, System.Data.Common.DBDataPermission
	/// ensures that an application has all the required permissions 
	/// needed to successfully verify database credentials.
	/// </summary>
	[Serializable]
	public class AseClientPermission : DBDataPermission
	{
		public AseClientPermission(PermissionState state) : base(state)
		{
		}

		/// <summary>
		/// Creates and returns a new, empty permission object.
		/// </summary>
		protected override System.Data.Common.DBDataPermission CreateInstance()
		{
			// CreateInstance must return this derived type, so copies and combinations made by the
			// base class stay AseClientPermission objects.
			return new AseClientPermission(PermissionState.None);
		}
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class 
		| AttributeTargets.Struct |	AttributeTargets.Constructor 
		| AttributeTargets.Method)]
	sealed public class AseClientPermissionAttribute
      : DBDataPermissionAttribute 
    {  
		public AseClientPermissionAttribute(SecurityAction action) 
			   : base(action) { }

       public override System.Security.IPermission CreatePermission() 
	   {
	      AseClientPermission p; 
		  // Unrestricted grants every connection right; otherwise the permission starts with none,
		  // and the attribute's connection string and key restrictions are added to it.
		  if (Unrestricted)
		  {
			  p = new AseClientPermission(PermissionState.Unrestricted);
		  }
		  else
		  {
			  p = new AseClientPermission(PermissionState.None);
			  p.Add(this.ConnectionString, this.KeyRestrictions, this.KeyRestrictionBehavior);
		  }

		  // AllowBlankPassword is copied in both branches, so an unrestricted attribute still
		  // carries the blank-password setting into the permission it creates.
		  p.AllowBlankPassword = this.AllowBlankPassword;
	      return p;
       }
    }
}
