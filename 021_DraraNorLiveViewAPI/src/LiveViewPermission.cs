namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Respresents a LiveView permission.
    /// </summary>
    public class LiveViewPermission
    {
        /// <summary>
        /// The type of the permission.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// The action granted by a permission.
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// The instance.
        /// </summary>
        public string Instance { get; private set; }

        /// <summary>
        /// Wild card value.
        /// </summary>
        public static readonly string WILDCARD = "*";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">type of the permission</param>
        public LiveViewPermission(PermissionType type) : this(type, PermissionAction.ALL)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">type of the permission</param>
        /// <param name="action">action of the permission</param>
        public LiveViewPermission(PermissionType type, PermissionAction action) : this(type, action, WILDCARD)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">type of the permission</param>
        /// <param name="action">action of the permission</param>
        /// <param name="instance">instance of the permission</param>
        public LiveViewPermission(PermissionType type, PermissionAction action, string instance) : this(type.StrValue(), action.StrValue(), instance)
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">type of the permission</param>
        /// <param name="action">action of the permission</param>
        /// <param name="instance">instance of the permission</param>
        public LiveViewPermission(string type, string action, string instance)
        {
            // A null part becomes the wildcard "*", so the string forms never show an empty
            // segment.
            this.Type = type == null ? WILDCARD : type;
            this.Action = action == null ? WILDCARD : action;
            this.Instance = instance == null ? WILDCARD : instance;
        }

        /// <summary>
        /// Make a "short" representation of the permission from the given type and action.
        /// </summary>
        /// <param name="type">the permission type</param>
        /// <param name="action">the permission action</param>
        /// <returns></returns>
        public static string MakeShort(PermissionType type, PermissionAction action)
        {
            LiveViewPermission perm = new LiveViewPermission(type, action);
            return perm.ToStringShort();
        }


        /// <summary>
        ///  String value as seen on the server. 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        { // keep in sync with server
            // The format "type:action:instance" must match the server; for example a permission
            // built only from a type gives "type:*:*".
            return string.Format("{0}:{1}:{2}", Type, Action, Instance);
        }

        /// <summary>
        /// String value as seen on the server for simple permissions, i.e. without instance.
        /// </summary>
        /// <returns></returns>
        public string ToStringShort()
        {
            return string.Format("{0}:{1}", Type, Action);
        }

    }

    /// <summary>
    /// Wrapper methods.
    /// </summary>
    public static class LiveViewPermissionExtensions
    {
        /// <summary>
        /// Gets the permission type pt's name value on the server.
        /// </summary>
        /// <param name="pt">The permission type</param>
        /// <returns>the permission type name</returns>
        public static string StrValue(this PermissionType pt)
        {
            // ALL maps to "*"; other names are lowercased, so renaming an enum member changes the
            // wire value.
            if (pt == PermissionType.ALL)
                return LiveViewPermission.WILDCARD;
            else
                return pt.ToString().ToLower();
        }

        /// <summary>
        /// Gets the permission action pt's name value on the server.
        /// </summary>
        /// <param name="pt">The permission action</param>
        /// <returns>the permission action name</returns>
        public static string StrValue(this PermissionAction pt)
        {
            if (pt == PermissionAction.ALL)
                return LiveViewPermission.WILDCARD;
            else
            {
                System.String init = pt.ToString().ToLower();
                // Alert actions drop their prefix, for example ALERT_ACTION_X becomes "x".
                if (init.StartsWith("alert_action_"))
                    return init.Substring("alert_action_".Length);
                System.String[] parts = init.Split(new char[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 1)
                    return parts[0];
                // Two or more parts become camelCase from the first two only, for example A_BC_D
                // gives "aBc" and drops "d".
                return parts[0] + System.Char.ToUpper(parts[1][0]).ToString() + parts[1].Substring(1);
            }
        }
    }
}
