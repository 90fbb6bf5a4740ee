/*
 * Provides the ASE client's code-access permission on top of DBDataPermission, plus an attribute
 * that turns declarative security settings into that permission, choosing its state from
 * Unrestricted.
 */
using System;
using System.Data.Common;
using System.Security.Permissions;

namespace Sybase.Data.AseClient1
{	
	[Serializable]
	public class AseClientPermission: DBDataPermission
	{
		public AseClientPermission(PermissionState state) : base(state) {}
		/// <summary>
		/// Gives the base class an empty instance of this type, starting from PermissionState.None.
		/// </summary>
		protected override DBDataPermission CreateInstance ()
		{
			return new AseClientPermission(PermissionState.None);
		}
	}

	[AttributeUsage (AttributeTargets.Assembly | AttributeTargets.Class |
			 AttributeTargets.Struct | AttributeTargets.Constructor |
			 AttributeTargets.Method)]
	[Serializable]
	public sealed class AseClientPermissionAttribute: DBDataPermissionAttribute
	{
		public AseClientPermissionAttribute(SecurityAction action): base(action){}
		public override System.Security.IPermission CreatePermission() 
		{
			AseClientPermission perm;
			if (this.Unrestricted)
				perm = new AseClientPermission(PermissionState.Unrestricted);
			else
				perm = new AseClientPermission(PermissionState.None);
			// The blank-password setting is copied whether the permission is unrestricted or not.
			perm.AllowBlankPassword = this.AllowBlankPassword;
			return perm;
		}
	}
} 
