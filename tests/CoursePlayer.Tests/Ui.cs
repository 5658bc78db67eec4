using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace CoursePlayer.Tests
{
    /// <summary>
    /// Runs test code on one WinForms thread, as the program has one, and answers the modal dialogs the
    /// program opens (message boxes, file dialogs, its own forms) the way a user would.
    /// </summary>
    public static class Ui
    {
        private static Control marshal;
        private static readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> handlers = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private static readonly HashSet<Form> seenForms = new HashSet<Form>();
        private static Exception answerError;

        /// <summary>Texts of every dialog shown since the last Reset: the title, then the message.</summary>
        public static readonly List<string> Shown = new List<string>();

        // Started on first use, not in a static constructor: the new thread reads this class's fields.
        private static void Start()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                IntPtr handle = marshal.Handle;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
                ready.Set();
                while (true)
                {
                    Application.Run();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        public static void Run(Action action)
        {
            lock (handlers)
            {
                if (marshal == null) Start();
            }
            Exception error = null;
            marshal.Invoke(new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }));
            error = answerError ?? error;
            answerError = null;
            if (error != null)
            {
                throw new Exception(error.Message + "; dialogs: " + string.Join(" / ", Shown), error);
            }
        }

        public static void Reset()
        {
            Run(() =>
            {
                handlers.Clear();
                Shown.Clear();
            });
        }

        /// <summary>The next dialog that fits is answered by the answer, once.</summary>
        public static void OnDialog(Func<Form, bool> fits, Action<Form> answer)
        {
            handlers.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(fits, answer));
        }

        public static void OnDialog<T>(Action<T> answer) where T : Form
        {
            OnDialog(f => f is T, f => answer((T)f));
        }

        /// <summary>Answers the next message box whose text holds the given text.</summary>
        public static void OnMessage(string text, DialogResult answer)
        {
            OnDialog(f => MessageOf(f)?.Contains(text) == true, f => f.DialogResult = answer);
        }

        /// <summary>Answers the next save dialog with the given file.</summary>
        public static void SaveAs(string path)
        {
            OnDialog(f => f.GetType().FullName.Contains("CommonDialog"), f =>
            {
                All<ComboBox>(f).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                All<Button>(f).First(b => b.Text.Replace("&", "") == "Save").PerformClick();
            });
        }

        /// <summary>Pumps messages until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, string what, int milliseconds = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("waited for " + what + "; dialogs: " + string.Join(" / ", Shown));
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static bool Saw(string text)
        {
            return Shown.Any(s => s.Contains(text));
        }

        /// <summary>Presses a mouse button over a tree node, through the tree's own MouseDown event.</summary>
        public static void MouseDown(TreeView tree, TreeNode node, MouseButtons button)
        {
            node.EnsureVisible();
            System.Drawing.Rectangle r = node.Bounds;
            Call(tree, "OnMouseDown", new MouseEventArgs(button, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0));
        }

        /// <summary>Clicks the item of the context menu that the program attached to the tree.</summary>
        public static void ContextMenuClick(TreeView tree, string text)
        {
            tree.ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == text).PerformClick();
        }

        public static TreeNode Node(TreeView tree, params string[] path)
        {
            TreeNodeCollection nodes = tree.Nodes;
            TreeNode node = null;
            foreach (string text in path)
            {
                node = nodes.Cast<TreeNode>().First(n => n.Text == text);
                nodes = node.Nodes;
            }
            return node;
        }

        public static T Field<T>(object obj, string name)
        {
            Type type = obj as Type ?? obj.GetType();
            FieldInfo field = null;
            for (Type t = type; field == null && t != null; t = t.BaseType)
            {
                field = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            }
            return (T)field.GetValue(obj is Type ? null : obj);
        }

        public static object Call(object obj, string name, params object[] args)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(obj, args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
            }
            throw new MissingMethodException(obj.GetType().Name, name);
        }

        public static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T) yield return (T)c;
                foreach (T child in All<T>(c)) yield return child;
            }
        }

        private static string MessageOf(Form form)
        {
            return form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) as string;
        }

        // Each answer runs after the timer's tick, on the dialog's own thread (the program shows some message
        // boxes from download threads), so that a dialog it opens in turn is answered too.
        private static void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || !form.Modal || seenForms.Contains(form)) continue;
                seenForms.Add(form);
                string message = MessageOf(form);
                Shown.Add(form.Text + ": " + message);
                var handler = handlers.FirstOrDefault(h => h.Key(form));
                if (handler.Value != null)
                {
                    handlers.Remove(handler);
                    form.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            handler.Value(form);
                        }
                        catch (Exception ex)
                        {
                            answerError = ex; // the dialog is closed, so that the test ends and reports it
                            form.Close();
                        }
                    }));
                }
                else if (message != null) // a message box no handler takes is answered OK
                {
                    form.BeginInvoke(new Action(() => form.DialogResult = DialogResult.OK));
                }
            }
            seenForms.RemoveWhere(f => f.IsDisposed);
        }
    }
}
