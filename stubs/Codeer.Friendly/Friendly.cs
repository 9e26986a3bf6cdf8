// Stand-in for Codeer.Friendly, Codeer.Friendly.Dynamic and Codeer.Friendly.Windows. No package registry
// here serves them, and their way in, injecting into another Windows process, cannot run under Mono. This
// stand-in runs a copy of the target's executable inside the calling process instead, and drives that copy's
// objects by reflection on its UI thread. It holds only the members that RunnerBase calls.
using System;
using System.Diagnostics;
using System.Dynamic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Codeer.Friendly
{
    /// <summary>
    /// One object of the target copy, or a type's static members when the object is null. Every member use
    /// runs on the copy's UI thread; strings, numbers and bools come back as they are, other objects wrapped.
    /// </summary>
    public class TargetObject : DynamicObject
    {
        private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private readonly Control _ui;
        private readonly Type _type;
        private readonly object _target;

        internal TargetObject(Control ui, Type type, object target)
        {
            _ui = ui;
            _type = type;
            _target = target;
        }

        private object Call(string name, BindingFlags flags, object[] args)
        {
            object value = _ui.Invoke(new Func<object>(() => _type.InvokeMember(name, flags | AnyMember, null, _target, args)));
            if (value == null || value is string || value is decimal || value.GetType().IsPrimitive) return value;
            return new TargetObject(_ui, value.GetType(), value);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = Call(binder.Name, BindingFlags.GetProperty, null);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Call(binder.Name, BindingFlags.SetProperty, new[] { value });
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = Call("Item", BindingFlags.GetProperty, indexes);
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Call(binder.Name, BindingFlags.InvokeMethod, args);
            return true;
        }

        /// <summary>
        /// The target object's own type, so that callers see the type of the control and not this wrapper's.
        /// </summary>
        public new Type GetType()
        {
            return _type;
        }

        public override string ToString()
        {
            return (string)Call("ToString", BindingFlags.InvokeMethod, null);
        }
    }
}

namespace Codeer.Friendly.Windows
{
    /// <summary>
    /// Runs a copy of the executable that a process was started from, on a background STA thread of this
    /// process. One copy runs at a time: a new process closes the copy before; the same process reuses it.
    /// </summary>
    public class WindowsAppFriend
    {
        private static int _processId;
        private static Thread _thread;
        private static Form _form;

        internal Form MainForm { get; private set; }

        public WindowsAppFriend(Process process)
        {
            if (_form == null || _processId != process.Id)
            {
                if (_form != null)
                {
                    _form.Invoke(new Action(_form.Close));
                    _thread.Join();
                }
                MethodInfo main = Assembly.LoadFrom(process.StartInfo.FileName).EntryPoint;
                object[] mainArgs = main.GetParameters().Length == 0 ? null : new object[] { new string[0] };
                _thread = new Thread(() => main.Invoke(null, mainArgs));
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.IsBackground = true;
                _thread.Start();
                while (Application.OpenForms.Count == 0 || !Application.OpenForms[0].IsHandleCreated)
                {
                    Thread.Sleep(10);
                }
                _form = Application.OpenForms[0];
                _processId = process.Id;
            }
            MainForm = _form;
        }
    }
}

namespace Codeer.Friendly.Dynamic
{
    public static class WindowsAppFriendExtensions
    {
        /// <summary>
        /// The static members of T in the target copy.
        /// </summary>
        public static dynamic Type<T>(this Windows.WindowsAppFriend app)
        {
            return new TargetObject(app.MainForm, typeof(T), null);
        }
    }
}
