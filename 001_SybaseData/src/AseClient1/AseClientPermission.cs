/*
 * Defines a code-access permission for the client and an attribute that builds it declaratively,
 * both resting on the DBDataPermission machinery. The attribute's CreatePermission turns the
 * Unrestricted flag into a PermissionState, adds the connection string and key restrictions to a
 * restricted one, and carries AllowBlankPassword across. CreateInstance supplies empty instances of
 * the permission type to the base class.
 */
using System;
using System.Data.Common;
using System.Security;
using System.Security.Permissions;

namespace Sybase.Data.AseClient1
{
	#region AseClientPermission Class

    /// <summary>
    /// Enables the .NET Framework to determine if the code has permission to
    /// access an ASE database.
    /// </summary>
    [Serializable()]
    public class AseClientPermission : DBDataPermission
    {
        /// <summary>
        /// Constructor to create an AseClientPermission object.
        /// </summary>
        public AseClientPermission(PermissionState state)
            : base(state) {}

        /// <summary>
        /// Create a new AseClientPermission object that is identical
        /// to this one.
        /// </summary>
        /// <returns>Returns the new DBDataPermission object.</returns>
        protected override DBDataPermission CreateInstance()
        {
            // The new object always starts in PermissionState.None, whatever this instance's
            // state; nothing from this instance is copied here.
            return new AseClientPermission(PermissionState.None);
        }
    }
        #endregion

    #region AseClientPermissionAttribute Class

    /// <summary>
    /// Used to validate all caller's in the stack for
    /// AseClientPermission.
    /// </summary>
    [Serializable()]
    [AttributeUsage(AttributeTargets.Class
        | AttributeTargets.Struct
        | AttributeTargets.Constructor
        | AttributeTargets.Method
        | AttributeTargets.Assembly)]
    public sealed class AseClientPermissionAttribute
        : DBDataPermissionAttribute
    {

        /// <summary>
        /// AseClientPermissionAttribute constructor.
        /// </summary>
        /// <param name="action">SecurityAction</param>
        public AseClientPermissionAttribute(SecurityAction action)
            : base(action) {}

        /// <summary>
        /// Called by the runtime to return a object that represents
        /// the security permission as defined by this object.
        /// </summary>
        /// <returns>Returns a permission object.</returns>
        public override IPermission CreatePermission()
        {
            AseClientPermission perm;
            // Unrestricted true gives a permission that grants everything; otherwise it starts
            // empty, and the attribute's connection string and key restrictions are added to it.
            if (this.Unrestricted)
            {
                perm = new AseClientPermission(PermissionState.Unrestricted);
            }
            else
            {
                perm = new AseClientPermission(PermissionState.None);
                perm.Add(this.ConnectionString, this.KeyRestrictions, this.KeyRestrictionBehavior);
            }
            // AllowBlankPassword is taken from the attribute in both branches.
            perm.AllowBlankPassword = base.AllowBlankPassword;
            return perm;
        }
    }

    #endregion
}
