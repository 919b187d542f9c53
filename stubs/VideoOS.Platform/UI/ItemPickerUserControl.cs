// Stands in for the host SDK (VideoOS.Platform.UI): a plain control to pick items of the allowed kinds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VideoOS.Platform.UI
{
    /// <summary>
    /// Lists ItemsToSelectFrom (of the kinds in KindFilter) with a check box each; the checked ones
    /// are ItemsSelected, and every change raises ItemsSelectedChangedEvent.
    /// </summary>
    public class ItemPickerUserControl : UserControl
    {
        private readonly CheckedListBox lista = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, DisplayMember = "Name" };
        private List<Item> itemsToSelectFrom = new List<Item>();
        private bool rellenando;

        public event EventHandler ItemsSelectedChangedEvent;

        public ItemPickerUserControl()
        {
            Controls.Add(lista);
            lista.ItemCheck += (s, e) => BeginInvokeIfCreated(() => { if (!rellenando) ItemsSelectedChangedEvent?.Invoke(this, EventArgs.Empty); });
        }

        private void BeginInvokeIfCreated(Action accion)
        {
            if (IsHandleCreated) BeginInvoke(accion); else accion();
        }

        public bool CategoryUserSelectable { get; set; }
        public bool GroupTabVisible { get; set; }
        public bool ServerTabVisible { get; set; }
        public bool ShowDisabledItems { get; set; }
        public bool SingleSelect { get; set; }
        public bool KindUserSelectable { get; set; }
        public Guid KindSelected { get; set; }
        public List<Guid> KindFilter { get; set; } = new List<Guid>();

        public List<Item> ItemsToSelectFrom
        {
            get { return itemsToSelectFrom; }
            set
            {
                List<Item> seleccionados = ItemsSelected;
                // Folders (FolderType other than No) are opened: their children are offered.
                itemsToSelectFrom = (value ?? new List<Item>()).SelectMany(i => i.FQID.FolderType == FolderType.No ? new List<Item> { i } : i.GetChildren())
                    .Where(i => KindFilter.Count == 0 || KindFilter.Contains(i.FQID.Kind)).ToList();
                ItemsSelected = seleccionados;
            }
        }

        public List<Item> ItemsSelected
        {
            get { return lista.CheckedItems.Cast<Item>().ToList(); }
            set
            {
                rellenando = true;
                lista.Items.Clear();
                HashSet<Guid> ids = new HashSet<Guid>((value ?? new List<Item>()).Select(i => i.FQID.ObjectId));
                foreach (Item i in itemsToSelectFrom)
                    lista.Items.Add(i, ids.Contains(i.FQID.ObjectId));
                rellenando = false;
            }
        }
    }
}
