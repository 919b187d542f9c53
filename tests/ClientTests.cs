using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform.Client;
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
        public void ViewListsThePanelAndArmsAPartitionItThenShowsArmed()
        {
            Arrancar();
            ZalraLiaWorkSpacePlugin espacio = new ZalraLiaWorkSpacePlugin(definicion);
            espacio.Init();
            ViewItemUserControl vista = espacio.ViewAndLayoutItem.ViewItems.Values.Single().GenerateViewItemManager().GenerateViewItemUserControl();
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
                    Assert.True(Esperar.Hasta(() => particiones.Items.Count == 2 && particiones.Items[1].SubItems[1].Text == "First floor"));
                    particiones.Items[1].Selected = true;
                    ((Button)vista.Controls.Find("btnArmar", true).Single()).PerformClick();
                    Assert.True(Esperar.Hasta(() => central.EstadoParticion(2) == "A"));
                    Assert.True(Esperar.Hasta(() => particiones.Items[1].SubItems[2].Text == Properties.strings.LBL_STATUS_ARMED));
                }
                finally
                {
                    vista.Close();
                }
            }
        }
    }
}
