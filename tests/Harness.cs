/*
 * Shared fixtures for the job tests. Metadata publishes a customer lookup as XML and returns its
 * fresh ID. TestForm shows a real form whose first box is bound to that ID, and drives that box by
 * focus, text and keys. Pump lets queued messages run after each step, and the reflection helpers
 * reach private fields and protected handlers. Parallel runs are switched off for the assembly,
 * since the tests share one message loop, the cursor and the clipboard.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ZENSANIA.Data.ORM;
using ZENSANIA.Metadatas;
using ZENSANIA.Serialization;
using ZENSANIA.Windows.UI.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Harness.Metadata names this type by its full name, so lookups load rows of it and Codes can
    /// cast each bound row back to it.
    /// </summary>
    public class Customer : DataEntity
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
    }

    /// <summary>
    /// A form laid out like designer code: the box extended by the component, then the next box.
    /// </summary>
    class TestForm : Form
    {
        public readonly TextBoxAutoComplete Auto = new TextBoxAutoComplete();
        public readonly TextBox Box = new TextBox();
        public readonly TextBox Next = new TextBox();

        public TestForm(Guid id, bool autoDropDown)
        {
            Auto.Enabled = true;
            Auto.SetAutoDropDown(Box, autoDropDown);
            Auto.SetMetadataID(Box, id);
            Auto.SetNextControl(Box, Next);
            Next.Top = 30;
            Controls.Add(Box);
            Controls.Add(Next);
            Show();
            // Pumping after Show lets the first activation and focus messages be handled before a
            // test reads any state.
            Harness.Pump();
        }

        public MetadataGrid.MetadataGridControl GridControl
        {
            get { return Auto.GetEntry(Box).GetGridControl(); }
        }

        public DataGridView Grid
        {
            // Reads the grid control's private field named "grid", so renaming that field breaks
            // every test that reads rows.
            get { return Harness.Get<DataGridView>(GridControl, "grid"); }
        }

        public string[] Codes
        {
            get { return Grid.Rows.Cast<DataGridViewRow>().Select(r => ((Customer)r.DataBoundItem).Code).ToArray(); }
        }

        public void Type(string text)
        {
            // The focus change is pumped before the text is set, so the box is already focused
            // when its text changes, as when a user types.
            Box.Focus();
            Harness.Pump();
            Box.Text = text;
            Harness.Pump();
        }

        /// <summary>A key pressed in the box: KeyDown, then KeyPress for keys that give a char.</summary>
        public void Key(Keys key, char keyChar = '\0')
        {
            // The box's protected handlers are invoked by reflection instead of posting a real
            // keystroke; a keyChar of '\0' sends KeyDown only.
            Harness.Call(Box, "OnKeyDown", new KeyEventArgs(key));
            if (keyChar != '\0')
                Harness.Call(Box, "OnKeyPress", new KeyPressEventArgs(keyChar));
            Harness.Pump();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the component along with the form, since no container owns it.
            Auto.Dispose();
            base.Dispose(disposing);
        }
    }

    static class Harness
    {
        /// <summary>
        /// Runs four rounds of DoEvents, each followed by a 20 ms sleep, about 80 ms in all. This
        /// gives the messages and timer ticks that a step queued time to be handled before the test
        /// checks the result.
        /// </summary>
        public static void Pump()
        {
            for (int i = 0; i < 4; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>The drop-down's mouse filters that the application holds (Mono's list).</summary>
        public static int MouseFilters()
        {
            // If the runtime has no field of this name, GetField returns null and the call throws.
            // The tests compare a count taken before a drop-down opens with one taken after it
            // closes.
            return ((System.Collections.IEnumerable)typeof(Application).GetField("message_filters", BindingFlags.NonPublic | BindingFlags.Static)
                .GetValue(null)).OfType<App.Input.MouseActivityFilter>().Count();
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(target, args);
        }

        public static string MetadataFile(Guid id)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Metadata", id + ".xml");
        }

        /// <summary>
        /// Publishes a customer lookup through the metadata service: Code and Name conditions,
        /// the three columns visible, ten rows at most.
        /// </summary>
        public static Guid Metadata(Action<InputMetadata> change = null)
        {
            // A fresh ID on every call gives each test its own file and its own cache entry.
            // UpdateCycle 30 is what MetadataIsKeptLocally reads back as a 30-minute lifetime.
            InputMetadata metadata = new InputMetadata
            {
                InputID = Guid.NewGuid(), Name = "Customers", DataType = typeof(Customer).FullName,
                ValueField = "Code", TextField = "Name", Top = 10, Width = 400, Height = 200, UpdateCycle = 30
            };
            foreach (string name in new[] { "Code", "Name", "City" })
            {
                // Index is read before the add, so the columns get 0, 1 and 2. The "!" on each
                // caption lets tests tell grid headers from column names.
                metadata.Columns.Add(new InputMetadata.InputColumn { Name = name, Caption = name + "!", Index = metadata.Columns.Count, Visible = true, Width = 90 });
                // City is a condition but is not enabled, so GetCondition is expected to list only
                // Code and Name.
                metadata.Conditions.Add(new InputMetadata.ConditionColumn { Name = name, Enable = name != "City" });
            }
            if (change != null)
                change(metadata);
            Directory.CreateDirectory(Path.GetDirectoryName(MetadataFile(metadata.InputID)));
            File.WriteAllText(MetadataFile(metadata.InputID), SerializeHelper.SerializeXml(metadata));
            return metadata.InputID;
        }

        /// <summary>Changes the published row cap; the file is newer than any fetch so far.</summary>
        public static void Republish(Guid id, int top)
        {
            string xml = File.ReadAllText(MetadataFile(id));
            File.WriteAllText(MetadataFile(id), Regex.Replace(xml, "<Top>[0-9]+</Top>", "<Top>" + top + "</Top>"));
            File.SetLastWriteTime(MetadataFile(id), DateTime.Now.AddMinutes(1));
        }

        /// <summary>Runs act on the first open form that matches, from a timer of its own.</summary>
        public static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread's message loop, including the loop a
            // modal dialog runs. This lets act drive a dialog while the call that showed it is
            // still waiting.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null)
                    return;
                // Disposing before act stops later ticks, so act runs only once even if it opens
                // another modal loop that keeps ticks coming.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        public static Customer[] Customers(params string[] codesAndNames)
        {
            // Each argument has the form "code:name", and one without a colon throws
            // IndexOutOfRangeException. For example, "K1:Kite" gives Code K1, Name Kite and City
            // Oslo.
            return codesAndNames.Select(s => new Customer { Code = s.Split(':')[0], Name = s.Split(':')[1], City = "Oslo" }).ToArray();
        }
    }
}
