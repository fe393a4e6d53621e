/*
 * Draws one preset tile from the Setup assigned to it and turns clicks into preset events for
 * whoever hosts it. updateButton is the single refresh path: it runs on load, on every Setup or
 * State change and on every theme change, and redraws the background, title, lock icon and
 * in-device icon in turn. A right click on the selected tile rebuilds the context menu from the
 * current connection, the lock permission and the installed certificates. Each menu item keeps its
 * choice in TabIndex, which the click handlers read back before they raise the matching event.
 * Renaming swaps the title text for an editor and saves through DSPDevice when the user presses
 * Return or the editor loses focus.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using DaldeLor.Help;
using DaldeLor;
using DaldeLor.Logic;
using DaldeLor.Logic.Connection;
using System.Windows.Media.Imaging;
using DaldeLor.CertificationCenter;

namespace ELTETO.Graphic
{
    public partial class PresetButton : UserControl
    {

        /// <summary>
        /// The events default to null and every raise checks for that, so a host only subscribes to
        /// the actions it handles; unhandled menu choices do nothing.
        /// </summary>
        public event PresetSelectionEvent selectionEvent = null;
        public event PresetImportEvent importEvent = null;
        public event PresetExportEvent exportEvent = null;
        public event PresetConfigurationCopyEvent copyEvent = null;
        public event PresetFactoryConfigurationEvent factoryEvent = null;
        public event PresetLoadFromDSPEvent loadEvent = null;
        public event PresetStoreToDSPEvent storeEvent = null;
        public event PresetDeleteFromDSPEvent deleteEvent = null;
        /// <summary>
        /// All drawing and menu building read this Setup; until one is assigned, updateButton
        /// returns early and the tile keeps its empty images.
        /// </summary>
        private Setup mySetup;

        //questa variabile memorizza il tag attuale
        private int slotTag;

        //questa variabile memorizza lo stato di questo bottone
        private ButtonState buttonState = ButtonState.NotSelected;

        public PresetButton()
        {
            InitializeComponent();
        }

        //quando viene caricato il pulsante va ad aggiungere il listener del thema
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The subscription lives only while the control is loaded, so an unloaded tile stops
            // redrawing on theme changes; updateButton here draws the tile with the theme that is
            // current at load time.
            ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(PresetButton_changeEvent);
            updateButton();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // handler that was added on load.
            ThemeMonitor.GetInstance().changeEvent -= new ThemeDidChange(PresetButton_changeEvent);
        }

        /// <summary>
        /// Assigning a Setup redraws at once, so the tile never shows data from the previous
        /// preset.
        /// </summary>
        public Setup Setup
        {
            get
            {
                return mySetup;
            }

            set
            {
                mySetup = value;
                updateButton();
            }
        }

        /// <summary>
        /// Selected and NotSelected change the background, the title colour, whether left click
        /// raises selection, and whether right click builds a menu.
        /// </summary>
        public ButtonState State
        {
            get
            {
                return buttonState;
            }
            set
            {
                buttonState = value;
                updateButton();
            }
        }

        /// <summary>
        /// Unlike Setup and State, setting the slot number does not redraw; it is read by the copy
        /// menu, which skips the matching entry, and by title saving.
        /// </summary>
        public int SlotTag
        {
            set
            {
                slotTag = value;
            }
            get
            {
                return slotTag;
            }
        }

        // questa funzione e' il carattere fondamentale di questo bottone va ad aggiornare il pulsante
        public void updateButton()
        {
            // Without a Setup none of the helpers below can run, because each reads mySetup
            // directly.
            if (mySetup == null) return;

            updateButtonImage();
            updateTitle();
            updateLockIcon();
            updateInDSPIcon();
        }

        private void updateButtonImage()
        {
            //attuale tema
            String actual_theme = ThemeMonitor.GetInstance().stringCurrentTheme();
            // The theme name is appended to the resource name, so every theme needs its own set of
            // images.
            dspBackgroundImage.Source = new BitmapImage(new Uri(@"/Resources/rounded_back_icon" + actual_theme + ".png", UriKind.Relative));
            lockBackgroundImage.Source = new BitmapImage(new Uri(@"/Resources/rounded_back_icon" + actual_theme + ".png", UriKind.Relative));
            // Only the unselected image varies with the theme; the selected image has a single
            // version for all themes.
            if (buttonState == ButtonState.NotSelected)
                presetButtonimage.Source = new BitmapImage(new Uri(@"/Resources/preset_button_not_selected" + actual_theme + ".png", UriKind.Relative));
            else
                presetButtonimage.Source = new BitmapImage(new Uri(@"/Resources/preset_button_selected.png", UriKind.Relative));
        }
        //aggiorna il titolo
        private void updateTitle()
        {
            // An unselected tile shows whether its preset holds a configuration through the text
            // colour, while a selected tile always uses the light blue colour.
            if (buttonState == ButtonState.NotSelected)
            {
                titleTextBox.Foreground = mySetup.haveConfiguration() ?
                    new SolidColorBrush(Constants.kEltarenColorFontActiviItem) :
                    new SolidColorBrush(Constants.kEltarenColorFontNotActiviItem);
            }
            else
            {
                titleTextBox.Foreground = new SolidColorBrush(Constants.kEltarenColorLightBlue);
            }

            String buttonTitle = mySetup.getButtonTitle();
            // A null or empty stored title falls back to the localized word Preset and a 1-based
            // number: SetupTag 0 shows "Preset 1", SetupTag 4 shows "Preset 5".
            titleTextBox.Text = (buttonTitle != null && buttonTitle.Length > 0) ? buttonTitle : LocalizerStrings.LocalizeString("Preset", "Preset") + " " + (mySetup.SetupTag + 1);
        }

        //aggiorna la nostra icone
        private void updateLockIcon()
        {
            // Public presets show no lock; a private one shows the normal lock when changes are
            // allowed and the red lock when they are not.
            if (mySetup.IsPrivate)
            {
                lockIcon.Visibility = Visibility.Visible;
                if (mySetup.areChangesAllowed())
                    lockIcon.Source = new BitmapImage(new Uri(@"/Resources/lock_icon_on.png", UriKind.Relative));
                else
                    lockIcon.Source = new BitmapImage(new Uri(@"/Resources/lock_icon_red.png", UriKind.Relative));
            }
            else
            {
                lockIcon.Visibility = Visibility.Hidden;
            }
        }

        //aggiorna l'icona del DSP
        public void updateInDSPIcon()
        {
            // When the Changed flag is set on a preset that is in the device, the off icon
            // replaces the on icon.
            if (mySetup.IsInDSP)
            {
                dspIcon.Visibility = Visibility.Visible;
                // The icon is picked again on every refresh, so callers change Changed and then
                // call updateInDSPIcon or updateButton to show it.
                if (mySetup.Changed)
                    dspIcon.Source = new BitmapImage(new Uri(@"/Resources/dsp_icon_off.png", UriKind.Relative));
                else
                    dspIcon.Source = new BitmapImage(new Uri(@"/Resources/dsp_icon_on.png", UriKind.Relative));
            }
            else
            {
                dspIcon.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Raised by ThemeMonitor; redrawing reloads every image with the new theme suffix.
        /// </summary>
        private void PresetButton_changeEvent()
        {
            updateButton();
        }

        #region manteniamo le richieste dell-utente
        private void PresetButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the selected tile builds a menu, and it rebuilds it on every right click so the
            // enabled states follow the current connection, lock and certificate state.
            if (e.ChangedButton == MouseButton.Right && buttonState == ButtonState.Selected)
            {
                Console.WriteLine("ci sono tag: {0}", mySetup.SetupTag);
                // Each item records its choice in TabIndex, because all the items in a group share
                // one click handler.
                ContextMenu contextMenu = new ContextMenu();

                //adesso facciamo la nostra import
                MenuItem mi_import = new MenuItem();
                mi_import.Header = LocalizerStrings.LocalizeString("Import", "Import");
                mi_import.Click += new RoutedEventHandler(import_Click);

                // questo e' il nostro export as
                MenuItem exportAs_mi = new MenuItem();
                exportAs_mi.Header = LocalizerStrings.LocalizeString("Export as", "Export as");

                // A preset whose changes are locked cannot be exported at all; otherwise Public
                // (TabIndex -1) comes first and then one entry per installed certificate.
                if (mySetup.areChangesAllowed())       // export di default
                {
                    // questo e' il nostro export as
                    MenuItem export_mi = new MenuItem();
                    export_mi.Header = LocalizerStrings.LocalizeString("Public", "Public");
                    export_mi.TabIndex = -1;
                    export_mi.Click += new RoutedEventHandler(export_Click);
                    exportAs_mi.Items.Add(export_mi);

                    //qui invece faremo una riga se ci sono dei certificati installati
                    if(CertificationCenter.GetInstace().InstalledCertificates.Count > 0)
                        exportAs_mi.Items.Add(new Separator());

                    //mi serve per sapere qual'e' il certificato che vado a salvare
                    foreach (Certificate currCert in CertificationCenter.GetInstace().InstalledCertificates)
                    {
                        // A certificate's label is the owner, then "-" and the company when a
                        // company is set, then " (Expired)" when it has expired; for example owner
                        // A, company B, expired gives "A-B (Expired)", shown disabled.
                        String company = (currCert.Company != null && currCert.Company.Length > 0) ? "-" + currCert.Company : "";
                        String dateRel = currCert.IsExpired() ? " (" + LocalizerStrings.LocalizeString("Expired", "Expired") + ")" : "";
                        MenuItem mi = new MenuItem();
                        mi.Header = currCert.Owner + company + dateRel;
                        // TabIndex holds the certificate's position in InstalledCertificates, and
                        // export_Click uses it to fetch the same certificate.
                        mi.TabIndex = CertificationCenter.GetInstace().InstalledCertificates.IndexOf(currCert);
                        mi.IsEnabled = !currCert.IsExpired();
                        mi.Click += new RoutedEventHandler(export_Click);

                        exportAs_mi.Items.Add(mi);
                    }
                }
                else        // export preset privato, i certificati non sono considerati
                {
                    // With export disabled, no certificate entry is added and the submenu cannot
                    // be opened.
                    exportAs_mi.IsEnabled = false;
                }

                //qui abbimo la nostra copia
                MenuItem copyAs_mi = new MenuItem();
                copyAs_mi.Header = LocalizerStrings.LocalizeString("Copy to preset", "Copy to preset");
                // Private presets cannot be copied, but the target list is still built below.
                copyAs_mi.IsEnabled = !mySetup.IsPrivate;
                // Targets are numbered from 1, so setup tag i-1 appears as number i; the entry
                // whose number equals slotTag is skipped, so with four setups and slotTag 2 the
                // menu lists 1, 3 and 4.
                for (int i = 1; i <= DSPDevice.GetInstance().SetupList.Count; i++)
                {
                    Setup currSetup = DSPDevice.GetInstance().getSetupWithTag(i - 1);
                    if (i != slotTag)
                    {
                        // A null or empty title falls back to "Preset " plus the same 1-based
                        // number, matching updateTitle.
                        string title = (currSetup.getButtonTitle() != null) ?
                                        ((currSetup.getButtonTitle().Length > 0) ? currSetup.getButtonTitle() : LocalizerStrings.LocalizeString("Preset", "Preset") + " " + (i)) :
                                        LocalizerStrings.LocalizeString("Preset", "Preset") + " " + (i);

                        MenuItem mi = new MenuItem();
                        mi.Header = title;
                        // The 1-based number is passed unchanged to copyEvent as the target slot.
                        mi.TabIndex = i;
                        mi.Click += new RoutedEventHandler(slotItem_Click);
                        copyAs_mi.Items.Add(mi);
                    }

                }

                //reset to default
                MenuItem resetToDefault_mi = new MenuItem();
                resetToDefault_mi.Header = LocalizerStrings.LocalizeString("Reset to default", "Reset to default");
                //qui sotto abbiamo : input routing, usb routing, toslink input routing, channel configuration e tutto
                MenuItem analog_mi = new MenuItem();
                analog_mi.Header = LocalizerStrings.LocalizeString("Analog input routing", "Analog input routing");
                // TabIndex 0 to 4 is cast straight to PresetDefaultType in reset_Click, so the
                // order of these values must match that enum.
                analog_mi.TabIndex = 0;
                analog_mi.IsEnabled = mySetup.areChangesAllowed();
                analog_mi.Click += new RoutedEventHandler(reset_Click);

                MenuItem usb_mi = new MenuItem();
                usb_mi.Header = LocalizerStrings.LocalizeString("USB input routing", "USB input routing");
                usb_mi.TabIndex = 1;
                usb_mi.IsEnabled = mySetup.areChangesAllowed();
                usb_mi.Click += new RoutedEventHandler(reset_Click);

                MenuItem tos_mi = new MenuItem();
                tos_mi.Header = LocalizerStrings.LocalizeString("Toslink input routing", "Toslink input routing");
                tos_mi.TabIndex = 2;
                tos_mi.IsEnabled = mySetup.areChangesAllowed();
                tos_mi.Click += new RoutedEventHandler(reset_Click);

                MenuItem configChannel_mi = new MenuItem();
                configChannel_mi.Header = LocalizerStrings.LocalizeString("Channels configuration", "Channels configuration");
                configChannel_mi.TabIndex = 3;
                configChannel_mi.IsEnabled = mySetup.areChangesAllowed();
                configChannel_mi.Click += new RoutedEventHandler(reset_Click);

                // Unlike the four partial resets, All has no IsEnabled rule, so it stays enabled
                // even when changes are not allowed.
                MenuItem allTheSettingsAnalog_mi = new MenuItem();
                allTheSettingsAnalog_mi.Header = LocalizerStrings.LocalizeString("All", "All");
                allTheSettingsAnalog_mi.TabIndex = 4;
                allTheSettingsAnalog_mi.Click += new RoutedEventHandler(reset_Click);
                resetToDefault_mi.Items.Add(analog_mi);
                resetToDefault_mi.Items.Add(usb_mi);
                resetToDefault_mi.Items.Add(tos_mi);
                resetToDefault_mi.Items.Add(configChannel_mi);
                resetToDefault_mi.Items.Add(allTheSettingsAnalog_mi);

                MenuItem reload_mi = new MenuItem();
                // The localized text keeps a %@ placeholder; string.Format only fills {0}-style
                // placeholders, so the device name is inserted only when the translation provides
                // one.
                reload_mi.Header = string.Format(LocalizerStrings.LocalizeString("Reload from %@", "Reload from %@"), DSPDevice.GetDeviceName());
                reload_mi.Click += new RoutedEventHandler(reload_Click);
                // Reload is enabled only when the device is connected and the preset is already in
                // the device.
                if (!Connector.Connected() || (Connector.Connected() && !mySetup.IsInDSP))
                    reload_mi.IsEnabled = false;

                MenuItem store_mi = new MenuItem();
                store_mi.Header = LocalizerStrings.LocalizeString("Store in memory as", "Store in memory as");
                if (!Connector.Connected())
                    store_mi.IsEnabled = false;

                // A preset with changes allowed can be stored as Public (TabIndex -1) or under any
                // valid certificate; a locked private preset can only be stored again as Private
                // (TabIndex -2) with its current owner.
                if (mySetup.areChangesAllowed())      // store di default
                {
                    MenuItem metaitem = new MenuItem();
                    metaitem.Header = LocalizerStrings.LocalizeString("Public", "Public");
                    metaitem.TabIndex = -1;
                    metaitem.Click += new RoutedEventHandler(store_click);
                    store_mi.Items.Add(metaitem);

                    // Here TabIndex is the loop index, which store_click uses to fetch the
                    // certificate; a null company is treated like an empty one.
                    for (int i = 0; i < CertificationCenter.GetInstace().InstalledCertificates.Count; ++i)
                    {
                        Certificate cert = (Certificate)CertificationCenter.GetInstace().InstalledCertificates[i];

                        String company = cert.Company;
                        if (company == null)
                            company = "";
                        else
                            company = company.Length > 0 ? "-" + company : "";

                        MenuItem mi = new MenuItem();
                        mi.Header = cert.Owner + company;
                        mi.TabIndex = i;
                        mi.IsEnabled = !cert.IsExpired();
                        mi.Click += new RoutedEventHandler(store_click);

                        store_mi.Items.Add(mi);
                    }
                }
                else         // store preset privato
                {
                    MenuItem metaitem = new MenuItem();
                    metaitem.Header = LocalizerStrings.LocalizeString("Private", "Private");
                    metaitem.TabIndex = -2;
                    metaitem.Click += new RoutedEventHandler(store_click);
                    store_mi.Items.Add(metaitem);
                }

                MenuItem delete_mi = new MenuItem();
                delete_mi.Header = string.Format(LocalizerStrings.LocalizeString("Delete from %@", "Delete from %@"), DSPDevice.GetDeviceName());
                delete_mi.Click += new RoutedEventHandler(delete_Click);
                // Delete needs both a connection and a preset that is already in the device.
                if (!Connector.Connected() || !mySetup.IsInDSP)
                    delete_mi.IsEnabled = false;

                // Checked while preset selection from the external switch is on;
                // enableExternalSwitchSelection ignores the toggle while connected.
                MenuItem externalSwitch_mi = new MenuItem();
                externalSwitch_mi.Header = LocalizerStrings.LocalizeString("External switch", "External switch");
                externalSwitch_mi.IsChecked = DSPDevice.GetInstance().IsExternaSwitchEnabled;
                externalSwitch_mi.IsEnabled = !Connector.Connected();
                externalSwitch_mi.Click += new RoutedEventHandler(externalSwitch_Click);

                // The order of this list, with separators between the groups, is the order the
                // user sees.
                contextMenu.Items.Add(mi_import);
                contextMenu.Items.Add(exportAs_mi);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(copyAs_mi);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(resetToDefault_mi);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(reload_mi);
                contextMenu.Items.Add(store_mi);
                contextMenu.Items.Add(delete_mi);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(externalSwitch_mi);
                // aggiungiamo il nostro alla fine
                ContextMenu = contextMenu;

            }
        }
        #endregion

        private void PresetButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking a tile that is already selected raises nothing; the host decides which tile
            // becomes Selected.
            if (selectionEvent != null && buttonState == ButtonState.NotSelected)
                selectionEvent(this);
        }

        #region modificare il nostro testo
        private void PresetButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click opens the editor for any public preset, and for a private preset only
            // when changes are allowed.
            if (e.ClickCount == 2 && ((mySetup.IsPrivate && mySetup.areChangesAllowed()) || !mySetup.IsPrivate))
            {
                titleEditText.Visibility = Visibility.Visible;
                // With a null title the editor keeps whatever text it last held.
                if (mySetup.getButtonTitle() != null)
                    titleEditText.Text = mySetup.getButtonTitle();
                titleEditText.Focus();
            }
        }

        private void titleEditText_KeyDown(object sender, KeyEventArgs e)
        {
            // Return and LostFocus both save; the editor is hidden before saving in both cases.
            if (e.Key == Key.Return)
            {
                // An empty editor saves an empty title, and updateTitle then shows the numbered
                // Preset fallback.
                String toSave = "";
                if (titleEditText.Text.Length > 0)
                    toSave = titleEditText.Text;
                titleEditText.Visibility = Visibility.Hidden;
                // The title is saved under slotTag, not under the Setup's own SetupTag.
                DSPDevice.GetInstance().saveTitleForSlot(toSave, mySetup, slotTag);
            }
        }

        private void titleEditText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the editor saves its text the same way as Return.
            String toSave = "";
            if (titleEditText.Text.Length > 0)
                toSave = titleEditText.Text;
            titleEditText.Visibility = Visibility.Hidden;
            DSPDevice.GetInstance().saveTitleForSlot(toSave, mySetup, slotTag);
        }
        #endregion

        #region import
        private void import_Click(object sender, RoutedEventArgs e)
        {
            // questo serve per non far rimanere il menu aperto quando viene premuto
            this.ContextMenu = null;
            if (importEvent != null)
                importEvent(this);
        }
        #endregion

        #region export
        private void export_Click(object sender, RoutedEventArgs e)
        {
            // TabIndex -1 means Public, so the event gets a null certificate; 0 or more indexes
            // InstalledCertificates.
            var mi = (sender as MenuItem);
            Certificate cert = null;
            // esportiamo con il nostro certificato in caso
            if (mi.TabIndex >= 0)
            {
                // The index was taken when the menu was built, so it assumes the certificate list
                // has not changed since then.
                cert = (Certificate)CertificationCenter.GetInstace().InstalledCertificates[mi.TabIndex];
            }
            // e adesso lanciamo l'evento sul nostro export
            if (exportEvent != null)
                exportEvent(this, cert);
        }
        #endregion

        #region reset preset
        private void reset_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (sender as MenuItem);
            // Clearing the menu before raising the event keeps it from staying open while the host
            // handles the reset.
            this.ContextMenu = null;
            if (factoryEvent != null)
                factoryEvent(this, (PresetDefaultType)mi.TabIndex);
        }
        #endregion

        #region reload da DSP
        private void reload_Click(object sender, RoutedEventArgs e)
        {
            this.ContextMenu = null;
            if (loadEvent != null)
                loadEvent(this);
        }
        #endregion

        #region store in DSP
        private void store_click(object sender, RoutedEventArgs e)
        {
            var mi = (sender as MenuItem);

            // -1, -2 and certificate indexes of 0 or more are the values written into TabIndex
            // when the store submenu was built.
            int index = mi.TabIndex;
            String owner_id = null;

            // Public storage passes a fixed owner id.
            if (index == -1)    // store di default
            {
                owner_id = "00000000000000000000000000000000";
            }
            else if (index == -2)   // store preset privato
            {
                // Private storage keeps the owner already recorded in the Setup.
                owner_id = mySetup.OwnerId;
            }
            else      // store preset certificato
            {
                Certificate cert = (Certificate)CertificationCenter.GetInstace().InstalledCertificates[index];
                Console.WriteLine("salva come privato " + cert.Owner + " " + cert.Company + " id " + cert.ID);
                // A certificate store uses the certificate's ID as the owner, so the preset
                // becomes private to that certificate.
                owner_id = cert.ID;
            }

            if (storeEvent != null)
                storeEvent(this, owner_id);
        }
        #endregion

        #region delete from DSP
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            // questo serve per non far rimanere il menu aperto quando viene premuto
            this.ContextMenu = null;
            if (deleteEvent != null)
                deleteEvent(this);
        }
        #endregion

        #region copy internal
        private void slotItem_Click(object sender, RoutedEventArgs e)
        {
            // questo serve per non far rimanere il menu aperto quando viene premuto
            MenuItem mi = (sender as MenuItem);
            // The menu is dropped before the host copies the preset, as for the other actions that
            // close it.
            this.ContextMenu = null;
            //esegue la delegate
            if (copyEvent != null)
                copyEvent(this, mi.TabIndex);
        }
        #endregion

        #region external switch
        private void externalSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Flips the device's external switch selection by passing the opposite of its current
            // state.
            DSPDevice.GetInstance().enableExternalSwitchSelection(!DSPDevice.GetInstance().IsExternaSwitchEnabled);
        }
        #endregion

    }
}
