using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform.Client;
using Message = VideoOS.Platform.Messaging.Message;
using Xunit;
using ZalraLia.Client;

namespace ZalraLia.Tests
{
    /// <summary>
    /// Smart Client: the operator view, the background plug-in and the panel stand-in joined on the bus.
    /// </summary>
    public class ClientTests : EventServer
    {
        [Fact]
        public void ViewListsThePanelArmsAPartitionAndShowsItsStatesLogAndLabels()
        {
            // The inherited setup saves a panel item, starts the background plug-in and waits
            // until the panel's zone and output items are named.
            Arrancar();
            // The workspace plug-in is built from the definition and must be initialised before
            // its single view item can be turned into a user control.
            ZalraLiaWorkSpacePlugin espacio = new ZalraLiaWorkSpacePlugin(definicion);
            espacio.Init();
            ViewItemUserControl vista = espacio.ViewAndLayoutItem.ViewItems.Values.Single().GenerateViewItemManager().GenerateViewItemUserControl();
            // The control is added to a form that is shown before the control's own Init, and the
            // form is disposed when the test ends.
            using (Form ventana = new Form())
            {
                ventana.Controls.Add(vista);
                ventana.Show();
                vista.Init();
                try
                {
                    ListBox paneles = (ListBox)vista.Controls.Find("listBoxPaneles", true).Single();
                    ListView particiones = (ListView)vista.Controls.Find("listViewParticiones", true).Single();
                    Assert.True(Esperar.Hasta(() => paneles.Items.Contains(ip)));
                    // Row 1 is the second partition: sub-item 1 holds its label and sub-item 2 its
                    // status text from the resources.
                    Assert.True(Esperar.Hasta(() => particiones.Items.Count == 2 && particiones.Items[1].SubItems[1].Text == "First floor"
                                                && particiones.Items[1].SubItems[2].Text == Properties.strings.LBL_STATUS_READY));
                    particiones.Items[1].Selected = true;
                    ((Button)vista.Controls.Find("btnArmar", true).Single()).PerformClick();
                    Assert.True(Esperar.Hasta(() => central.EstadoParticion(2) == "A"));
                    // The row's status text changes only after the background plug-in broadcasts
                    // the new partition state.
                    Assert.True(Esperar.Hasta(() => particiones.Items[1].SubItems[2].Text == Properties.strings.LBL_STATUS_ARMED));

                    // A log request made twice lists each entry once, in time order.
                    ListBox log = (ListBox)vista.Controls.Find("listBoxLog", true).Single();
                    Button ver = (Button)vista.Controls.Find("btnVerUltimos", true).Single();
                    NumericUpDown ultimos = (NumericUpDown)vista.Controls.Find("numUltimos", true).Single();
                    // Requesting one entry first gives a baseline of exactly one line in the log
                    // list.
                    ultimos.Value = 1;
                    ver.PerformClick();
                    Assert.True(Esperar.Hasta(() => log.Items.Count == 1));
                    central.Ejecutar("open 1");
                    central.Ejecutar("close 1");
                    ultimos.Value = 2;
                    ver.PerformClick();
                    // Both sides are sorted before comparison, so this checks that the list holds
                    // exactly the panel's last two log entries, whatever order it shows them in.
                    string[] esperadas = central.Log.Skip(central.Log.Count - 2).OrderBy(l => l).ToArray();
                    Assert.True(Esperar.Hasta(() => log.Items.Cast<string>().OrderBy(l => l).SequenceEqual(esperadas)), string.Join(" / ", log.Items.Cast<string>()));
                    // These three entries reach the view only through the bus, as if the
                    // background plug-in had sent them.
                    foreach (string entrada in new[] { "01/02/2020 10:00:00 Later", "Without time", "02/01/2020 10:00 Earlier" })
                        bus.TransmitMessage(new Message(ZalraLiaDefinition.BG_EventoLog) { Data = entrada }, null, null, null);
                    // Five lines means the two panel entries plus the three broadcast ones, with
                    // none dropped or repeated.
                    Assert.True(Esperar.Hasta(() => log.Items.Count == 5));
                    // The Earlier entry must come before Later even though it was sent after it,
                    // and the entry with no time must sit last of the five.
                    Assert.Equal(new[] { "02/01/2020 10:00 Earlier", "01/02/2020 10:00:00 Later", "Without time" }, new[] { (string)log.Items[0], (string)log.Items[1], (string)log.Items[4] });

                    // Labels that come before the zone numbers wait for them.
                    bus.TransmitMessage(new Message(ZalraLiaDefinition.BG_Paneles) { Data = "127.0.0.99;2;4;1" }, null, null, null);
                    Assert.True(Esperar.Hasta(() => paneles.Items.Contains("127.0.0.99")));
                    paneles.SelectedItem = "127.0.0.99";
                    // The labels arrive before the zone relation, so the view has no zone numbers
                    // to attach them to yet.
                    bus.TransmitMessage(new Message(ZalraLiaDefinition.BG_LabelsPanel) { Data = "127.0.0.99|Ground~First|Door~Hall~Store~Roof" }, null, null, null);
                    bus.TransmitMessage(new Message(ZalraLiaDefinition.BG_RelacionZonasParticionesPanel) { Data = "127.0.0.99|P01;1-2|P02;5-9" }, null, null, null);
                    ListView zonas = (ListView)vista.Controls.Find("listViewZonas", true).Single();
                    // Four rows with the third numbered 5 and the fourth labelled Roof means the
                    // four zone labels are matched to rows by position, not by zone number.
                    Assert.True(Esperar.Hasta(() => zonas.Items.Count == 4 && zonas.Items[2].Text == "5" && zonas.Items[3].SubItems[1].Text == "Roof"));
                }
                finally
                {
                    // Closing in finally releases the view's bus registrations even when an
                    // assertion fails.
                    vista.Close();
                }
            }
        }
    }
}
