/*
 * Keeps an attached SecureString property and a PasswordBox's SecurePassword in step. Each
 * PasswordChanged writes the box's SecurePassword into the property, which flows out through the
 * two-way binding. A value coming from the binding is copied into the box only while the box is
 * empty. SecurePasswordToString turns a SecureString into a plain string through unmanaged memory.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// Binds the SecurePassword of a PasswordBox (SecurePassword="{Binding ...}" as attached
    /// property) and reads a SecureString as text.
    /// </summary>
    public static class PasswordBoxAttach
    {
        public static readonly DependencyProperty SecurePasswordProperty = DependencyProperty.RegisterAttached(
            "SecurePassword", typeof(SecureString), typeof(PasswordBoxAttach),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSecurePasswordChanged));

        public static SecureString GetSecurePassword(DependencyObject obj) => (SecureString)obj.GetValue(SecurePasswordProperty);

        public static void SetSecurePassword(DependencyObject obj, SecureString value) => obj.SetValue(SecurePasswordProperty, value);

        private static void OnSecurePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not PasswordBox box) return;
            // Unhooking first keeps the handler attached only once, however often the property
            // changes. It also keeps the Password assignment below from raising PasswordChanged
            // back into the property.
            box.PasswordChanged -= PasswordChanged;
            // A password set from the model is shown in the box once.
            if (e.NewValue is SecureString password && !ReferenceEquals(password, box.SecurePassword) && box.Password.Length == 0)
                box.Password = SecurePasswordToString(password);
            box.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            // The box's own SecurePassword instance is stored, so the ReferenceEquals test in
            // OnSecurePasswordChanged skips copying when this value comes back through the
            // callback.
            SetSecurePassword(box, box.SecurePassword);
        }

        public static string SecurePasswordToString(SecureString password)
        {
            if (password == null) return string.Empty;
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                return Marshal.PtrToStringUni(pointer) ?? string.Empty;
            }
            finally
            {
                // Zeroes and frees the unmanaged copy even if reading it fails; the returned
                // managed string is not cleared.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
