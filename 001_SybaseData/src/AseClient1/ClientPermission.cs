/*
 * Defines a code-access permission for the ASE client and an attribute that builds it
 * declaratively. CreatePermission turns the attribute's Unrestricted, connection string, key
 * restriction and blank-password settings into one permission instance. Storage and checks come
 * from the DBDataPermission base, which the permission only extends.
 */
using System;
using System.Data.Common;
using System.Security.Permissions;

namespace Sybase.Data.AseClient1
{
	#region AseClientPermission
	[Serializable]
	public class AseClientPermission : DBDataPermission
	{
		public AseClientPermission (PermissionState state) : base(state)
		{
		}

		/// <summary>
		/// The base class uses this to get a fresh instance of the same type, so the copy starts
		/// with no access granted.
		/// </summary>
		protected override DBDataPermission CreateInstance ()
		{
			return new AseClientPermission (PermissionState.None);
		}
	}
	#endregion

	#region AseClientPermissionAttribute
	[Serializable]
	[AttributeUsage (AttributeTargets.Assembly | 
					 AttributeTargets.Class | 
					 AttributeTargets.Method | 
					 AttributeTargets.Struct |
					 AttributeTargets.Constructor)]
	public sealed class AseClientPermissionAttribute : DBDataPermissionAttribute
	{
		public AseClientPermissionAttribute (SecurityAction action) : base(action)
		{
		}

		public override System.Security.IPermission CreatePermission ()
		{
			AseClientPermission perm = null;

			// Unrestricted grants every connection; otherwise the permission starts with no
			// access, and the attribute's connection string and key restrictions are added to it.
			if (this.Unrestricted)
				perm = new AseClientPermission (PermissionState.Unrestricted);
			else
			{
				perm = new AseClientPermission (PermissionState.None);
				perm.Add (this.ConnectionString, this.KeyRestrictions, this.KeyRestrictionBehavior);
			}

			// This is set after either branch, so the blank-password setting applies even to an
			// unrestricted permission.
			perm.AllowBlankPassword = this.AllowBlankPassword;

			return perm;
		}
	}
	#endregion
}
