/*
 * Presents one amplifier output channel as a clickable button and keeps it in step with the shared
 * DSPDevice and ThemeMonitor singletons. While loaded, the control listens to both singletons'
 * change events and redraws its background image, speaker icon and title through updateButton,
 * updateMuting and updateTitle. A left click raises selectionEvent, and a double click on the
 * title opens an inline text box whose text becomes the channel alias. A right click builds a
 * fresh context menu whose items call back into DSPDevice, most of them after a confirmation
 * dialog. Channel must be assigned before the control loads or before Selected is set, because the
 * update methods read it.
 */
namespace ELTETO.Graphic {
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using DaldeLor;
    using DaldeLor.Help;
    using DaldeLor.Logic;
    using DaldeLor.Logic.Channels;

    using WPFCustomMessageBox;

    /// <summary>
    /// Lógica de interacción para ChannelButton.xaml
    /// </summary>
    public partial class ChannelButton : UserControl {

        /// <summary>
        /// Assigned from outside through the Channel property; the control never creates or
        /// replaces it itself.
        /// </summary>
        private DaldeLor.Logic.Channels.Channel myChannel;
        /// <summary>
        /// Only gates selectionEvent in button_MouseLeftButtonUp; the background image ignores it
        /// and instead compares myChannel with the device's selected channel.
        /// </summary>
        private Boolean selected;

        /// <summary>
        /// Raised with this button as argument when an unselected button is left-clicked; the
        /// background image follows DSPDevice.SelectedChannel, not this event.
        /// </summary>
        public event ChannelButtonSelection selectionEvent;

        public ChannelButton() {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Subscriptions are made even when no channel is assigned yet, and each one is paired
            // with a removal in UserControl_Unloaded.
            DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(DSPDevice_changeEvent);
            ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(ChannelButton_changeEvent);
            titleEditTextBox.LostFocus += new RoutedEventHandler(titleEditTextBox_LostFocus);
            // Without a channel only the first refresh is skipped; the update methods below all
            // read myChannel.
            if (myChannel == null) return;
            updateLabelTextColor();
            updateButton();
            updateMuting();
            updateTitle();
        }

        /// <summary>
        /// Removing the handlers matters because the singletons hold references to them; without
        /// this an unloaded button would stay reachable and keep redrawing on device changes. A new
        /// delegate built from the same target and method compares equal, so -= removes the one
        /// added in UserControl_Loaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            ThemeMonitor.GetInstance().changeEvent -= new ThemeDidChange(ChannelButton_changeEvent);
            titleEditTextBox.LostFocus -= new RoutedEventHandler(titleEditTextBox_LostFocus);
            DSPDevice.GetInstance().changeEvent -= new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        /// <summary>
        /// The setter only stores the channel and redraws nothing; the view refreshes on load, when
        /// Selected is set, or on the next device or theme event.
        /// </summary>
        public Channel Channel {
            get { return myChannel; }
            set
            {
                myChannel = value;
            }
        }

        /// <summary>
        /// Setting this redraws the background through updateButton, which reads myChannel, so
        /// Channel has to be assigned first.
        /// </summary>
        public Boolean Selected {
            get { return selected; }
            set
            {
                selected = value;
                updateButton();
            }
        }

        /// <summary>
        /// Day gets the day font colour; any other theme value falls through to the night colour.
        /// </summary>
        private void updateLabelTextColor() {
            Theme theme = ThemeMonitor.GetInstance().CurrentTheme;
            this.titleTextBlock.Foreground = (theme == Theme.Day) ? new SolidColorBrush(Constants.kEltarenColorFontDay) : new SolidColorBrush(Constants.kEltarenColorFontNight);
        }

        /// <summary>
        /// Picks one of three backgrounds: the selected image when this channel is the device's
        /// selected channel, otherwise a linked or plain unselected image whose file name has the
        /// theme string appended before .png. The selected image has no theme variant.
        /// </summary>
        private void updateButton() {
            Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;
            if (myChannel == currentChannel) {
                channelButtonImage.Source = new BitmapImage(new Uri(@"/Resources/channel_button_selected.png", UriKind.Relative));
            } else {
                String themePrefix = ThemeMonitor.GetInstance().stringCurrentTheme();
                // isChannelLinked against the device's selected channel decides between the linked
                // and the plain unselected variant.
                if (myChannel.isChannelLinked(currentChannel))
                    channelButtonImage.Source = new BitmapImage(new Uri(@"/Resources/channel_button_linked_not_selected" + themePrefix + ".png", UriKind.Relative));
                else
                    channelButtonImage.Source = new BitmapImage(new Uri(@"/Resources/channel_button_not_selected" + themePrefix + ".png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Mute wins over output type: a muted channel always shows the off icon, an unmuted
        /// subwoofer output shows the orange icon, and any other output type shows the normal on
        /// icon.
        /// </summary>
        private void updateMuting() {
            Boolean muteActive = myChannel.Mute;
            if (muteActive) {
                channelImage.Source = new BitmapImage(new Uri(@"/Resources/speaker_icon_off.png", UriKind.Relative));    //OFF
            } else {
                channelImage.Source = (myChannel.OutputChannelType == OutputChannelEnum.OutChSub) ? new BitmapImage(new Uri(@"/Resources/speaker_icon_orange.png", UriKind.Relative)) : new BitmapImage(new Uri(@"/Resources/speaker_icon_on.png", UriKind.Relative));    //ON
            }
        }

        /// <summary>
        /// Without an alias the title is the localized word for Channel followed by ChannelTag plus
        /// one, so tag 0 reads as Channel 1. Unlike the other update methods this one is public.
        /// </summary>
        public void updateTitle() {
            if (myChannel.Alias != null)
                titleTextBlock.Text = myChannel.Alias;
            else
                titleTextBlock.Text = String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), myChannel.ChannelTag + 1);
        }

        /// <summary>
        /// Theme changes affect text colour and the themed image files, so those three parts are
        /// redrawn; the title text itself does not depend on the theme.
        /// </summary>
        private void ChannelButton_changeEvent() {
            updateLabelTextColor();
            updateButton();
            updateMuting();
        }

        /// <summary>
        /// Commits the inline edit when focus leaves the box. An empty box becomes a null alias,
        /// which makes updateTitle fall back to the numbered default name. The text block is not
        /// written here; updateTitle refreshes it on a tccChannelName device event.
        /// </summary>
        private void titleEditTextBox_LostFocus(object sender, RoutedEventArgs e) {
            String newAlias = null;
            if (titleEditTextBox.Text.Length > 0) newAlias = titleEditTextBox.Text;
            titleEditTextBox.Visibility = Visibility.Hidden;
            DSPDevice.GetInstance().changeChannelAlias(myChannel, newAlias);
        }

        /// <summary>
        /// Only a double click starts renaming. Clicks on the title go to this text block, not to
        /// the sibling images whose handlers raise selectionEvent.
        /// </summary>
        private void titleTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (e.ClickCount == 2) {
                // Passes nulls because renameChannel ignores its arguments; the same method serves
                // the context menu's Rename item.
                renameChannel(null, null);
            }
        }

        /// <summary>
        /// Return commits the same way as losing focus: empty text maps to a null alias, the box is
        /// hidden and the device receives the new alias. Other keys just edit the text.
        /// </summary>
        private void titleEditTextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) {
                String newAlias = null;
                if (titleEditTextBox.Text.Length > 0) newAlias = titleEditTextBox.Text;
                titleEditTextBox.Visibility = Visibility.Hidden;
                DSPDevice.GetInstance().changeChannelAlias(myChannel, newAlias);
            }
        }

        /// <summary>
        /// Fires only for a button not already marked Selected, so clicking the current channel
        /// again raises nothing.
        /// </summary>
        private void button_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (selectionEvent != null && selected == false) selectionEvent(this);
        }

        /// <summary>
        /// Rebuilds the whole context menu on every right click, so check marks, enabled states and
        /// channel names reflect the current device state. Copy, link and unlink need the selected
        /// setup to allow changes; rename, output type and default configuration stay enabled.
        /// </summary>
        private void button_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;

            ContextMenu contextMenu = new ContextMenu();

            MenuItem renameMenu = new MenuItem();
            renameMenu.Header = LocalizerStrings.LocalizeString("Rename channel", "Rename channel");
            renameMenu.Click += new RoutedEventHandler(renameChannel);

            Separator separatorRename = new Separator();

            // MenuItem standardOutChangeMenu
            MenuItem standardOutChangeMenu = new MenuItem();
            standardOutChangeMenu.Header = LocalizerStrings.LocalizeString("Standard output", "Standard output");
            // TabIndex is reused to carry the OutputChannelEnum value that changeOutType casts
            // back.
            standardOutChangeMenu.TabIndex = (Int32)OutputChannelEnum.OutChHighLow;
            standardOutChangeMenu.Click += new RoutedEventHandler(changeOutType);
            // The item for the channel's current output type gets the check mark; the other stays
            // unchecked.
            if (myChannel.OutputChannelType == OutputChannelEnum.OutChHighLow) standardOutChangeMenu.IsChecked = true;

            // MenuItem subwooferOutChangeMenu
            MenuItem subwooferOutChangeMenu = new MenuItem();
            subwooferOutChangeMenu.Header = LocalizerStrings.LocalizeString("Sub output", "Sub output");
            subwooferOutChangeMenu.TabIndex = (Int32)OutputChannelEnum.OutChSub;
            subwooferOutChangeMenu.Click += new RoutedEventHandler(changeOutType);
            if (myChannel.OutputChannelType == OutputChannelEnum.OutChSub) subwooferOutChangeMenu.IsChecked = true;

            Separator separator = new Separator();

            MenuItem copyChannelFromMenu = new MenuItem();
            copyChannelFromMenu.Header = LocalizerStrings.LocalizeString("Copy from channel", "Copy from channel");
            copyChannelFromMenu.IsEnabled = currentSetup.areChangesAllowed();
            DSPDevice dspDevice = DSPDevice.GetInstance();
            // The items below store the channel's position in this list in TabIndex, and the click
            // handlers index the same list with it, so the list order must stay the same while the
            // menu is open.
            ArrayList channels = dspDevice.Channels;
            for (var i = 0; i < channels.Count; i++) {
                Channel dspDeviceChannel = (Channel) channels[i];
                // The button's own channel is left out by comparing ChannelTag, so no item offers
                // copying or linking a channel to itself.
                if (dspDeviceChannel.ChannelTag == myChannel.ChannelTag) continue;
                // The fallback label uses list position plus one, so the third entry reads Channel
                // 3.
                String channelAlias = dspDeviceChannel.Alias != null ? dspDeviceChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), i + 1);
                MenuItem channelMenuItem = new MenuItem();
                channelMenuItem.Header = channelAlias;
                channelMenuItem.TabIndex = i;
                channelMenuItem.Click += new RoutedEventHandler(ChCopyFrom_Click);
                copyChannelFromMenu.Items.Add(channelMenuItem);
            }

            // Same list as Copy from channel, but each item calls ChCopyTo_Click.
            MenuItem copyChannelTo = new MenuItem();
            copyChannelTo.Header = LocalizerStrings.LocalizeString("Copy to channel", "Copy to channel");
            copyChannelTo.IsEnabled = currentSetup.areChangesAllowed();
            for (var i = 0; i < channels.Count; i++) {
                Channel dspDeviceChannel = (Channel) channels[i];
                if (dspDeviceChannel.ChannelTag == myChannel.ChannelTag) continue;
                String channelAlias = dspDeviceChannel.Alias != null ? dspDeviceChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), i + 1);
                MenuItem channelMenuItem = new MenuItem();
                channelMenuItem.Header = channelAlias;
                channelMenuItem.TabIndex = i;
                channelMenuItem.Click += new RoutedEventHandler(ChCopyTo_Click);
                copyChannelTo.Items.Add(channelMenuItem);
            }

            Separator separatorCopy = new Separator();
            // Not gated by areChangesAllowed; factorySetupForChannel picks a different reset call
            // when changes are not allowed.
            MenuItem factorySetupChannelMenu = new MenuItem();
            factorySetupChannelMenu.Header = LocalizerStrings.LocalizeString("Default configuration", "Default configuration");
            factorySetupChannelMenu.Click += new RoutedEventHandler(factorySetupForChannel);

            Separator separatorChannelLinkage = new Separator();

            MenuItem linkMenu = new MenuItem();
            linkMenu.Header = LocalizerStrings.LocalizeString("Link channel", "Link channel");
            linkMenu.IsEnabled = currentSetup.areChangesAllowed();
            for (var i = 0; i < channels.Count; i++) {
                Channel dspDeviceChannel = (Channel) channels[i];
                if (dspDeviceChannel.ChannelTag == myChannel.ChannelTag) continue;
                String channelAlias = dspDeviceChannel.Alias != null ? dspDeviceChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), i + 1);
                MenuItem channelMenuItem = new MenuItem();
                channelMenuItem.Header = channelAlias;
                channelMenuItem.TabIndex = i;
                // The check mark shows an existing link with that channel; ChLink_Click reads the
                // same state to decide between unlinking and linking.
                channelMenuItem.IsChecked = dspDeviceChannel.isChannelLinked(myChannel);
                channelMenuItem.Click += new RoutedEventHandler(ChLink_Click);
                linkMenu.Items.Add(channelMenuItem);
            }

            MenuItem unlinkMenu = new MenuItem();
            unlinkMenu.Header = LocalizerStrings.LocalizeString("Unlink channel", "Unlink channel");
            unlinkMenu.Click += new RoutedEventHandler(ChUnlink_Click);
            // Unlink is offered only when the setup allows changes and the channel has a link
            // neighbour, either PreviousChannel or NextChannel.
            if (currentSetup.areChangesAllowed())
                unlinkMenu.IsEnabled = myChannel.PreviousChannel != null || myChannel.NextChannel != null;
            else
                unlinkMenu.IsEnabled = false;

            // Items are added in display order; the separators group rename, output type, copy,
            // reset and linking.
            contextMenu.Items.Add(renameMenu);
            contextMenu.Items.Add(separatorRename);
            contextMenu.Items.Add(standardOutChangeMenu);
            contextMenu.Items.Add(subwooferOutChangeMenu);
            contextMenu.Items.Add(separator);
            contextMenu.Items.Add(copyChannelFromMenu);
            contextMenu.Items.Add(copyChannelTo);
            contextMenu.Items.Add(separatorCopy);
            contextMenu.Items.Add(factorySetupChannelMenu);
            contextMenu.Items.Add(separatorChannelLinkage);
            contextMenu.Items.Add(linkMenu);
            contextMenu.Items.Add(unlinkMenu);
            // Assigning ContextMenu replaces the menu built on the previous right click.
            this.ContextMenu = contextMenu;
        }

        /// <summary>
        /// The clicked item's TabIndex is the list position set when the menu was built, not a
        /// ChannelTag value. The picked channel goes first and this channel second into
        /// copyChannels, the reverse of ChCopyTo_Click, matching the "copied from" prompt.
        /// </summary>
        private void ChCopyFrom_Click(object sender, RoutedEventArgs e) {
            MenuItem menuItemChannel = (MenuItem) sender;
            Int32 destChannelTag = menuItemChannel.TabIndex;
            DSPDevice dspDevice = DSPDevice.GetInstance();
            ArrayList channels = dspDevice.Channels;
            Channel destinationChannel = (Channel) channels[destChannelTag];

            String destChannelAlias = destinationChannel.Alias != null ? destinationChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), destChannelTag + 1);

            MessageBoxResult result;
            MessageBoxButton messageBoxButtons = MessageBoxButton.YesNo;
            MessageBoxImage messageBoxImage = MessageBoxImage.Exclamation;
            String messageBoxtext = String.Format(LocalizerStrings.LocalizeString("Configuration is going to be copied from %@, are you sure?", "Configuration is going to be copied from %@, are you sure?"), destChannelAlias);
            result = MessageBox.Show(messageBoxtext, DSPDevice.GetDeviceName(), messageBoxButtons, messageBoxImage);
            // Nothing is copied unless the user answers Yes.
            if (result == MessageBoxResult.Yes) {
                dspDevice.copyChannels(destinationChannel, myChannel);
            }
        }

        /// <summary>
        /// Mirror of ChCopyFrom_Click, with this channel first and the picked channel second in
        /// copyChannels.
        /// </summary>
        private void ChCopyTo_Click(object sender, RoutedEventArgs e) {
            MenuItem menuItemChannel = (MenuItem) sender;
            Int32 destChannelTag = menuItemChannel.TabIndex;
            DSPDevice dspDevice = DSPDevice.GetInstance();
            ArrayList channels = dspDevice.Channels;
            Channel destinationChannel = (Channel) channels[destChannelTag];

            String destChannelAlias = destinationChannel.Alias != null ? destinationChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), destChannelTag + 1);

            MessageBoxResult result;
            MessageBoxButton messageBoxButtons = MessageBoxButton.YesNo;
            MessageBoxImage messageBoxImage = MessageBoxImage.Exclamation;
            String messageBoxtext = String.Format(LocalizerStrings.LocalizeString("Configuration is going to be copied to %@, are you sure?", "Configuration is going to be copied to %@, are you sure?"), destChannelAlias);
            result = MessageBox.Show(messageBoxtext, DSPDevice.GetDeviceName(), messageBoxButtons, messageBoxImage);
            if (result == MessageBoxResult.Yes) {
                dspDevice.copyChannels(myChannel, destinationChannel);
            }
        }

        /// <summary>
        /// Shows the edit box over the title and focuses it, prefilled with the alias when one
        /// exists; the edit ends in titleEditTextBox_KeyDown on Return or in
        /// titleEditTextBox_LostFocus.
        /// </summary>
        private void renameChannel(object sender, RoutedEventArgs e) {
            titleEditTextBox.Visibility = Visibility.Visible;
            if (myChannel.Alias != null) titleEditTextBox.Text = myChannel.Alias;
            titleEditTextBox.Focus();
        }

        /// <summary>
        /// The item's TabIndex holds the OutputChannelEnum value set in button_MouseRightButtonUp,
        /// so the cast yields OutChHighLow or OutChSub. Clicking the already checked type still
        /// calls changeChannelOutput.
        /// </summary>
        private void changeOutType(object sender, RoutedEventArgs e) {
            MenuItem menuItemChannel = (MenuItem) sender;
            Console.WriteLine(menuItemChannel.TabIndex);
            OutputChannelEnum outType = (OutputChannelEnum) menuItemChannel.TabIndex;
            DSPDevice.GetInstance().changeChannelOutput(myChannel, outType);
        }

        /// <summary>
        /// Asks for confirmation naming the channel, then resets it. The reset call depends on the
        /// selected setup: defaultConfigurationForChannel when changes are allowed,
        /// defaultFreeConfigurationForChannel when they are not.
        /// </summary>
        private void factorySetupForChannel(object sender, RoutedEventArgs e) {
            String channelAlias = myChannel.Alias != null ? myChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), myChannel.ChannelTag + 1);

            MessageBoxResult result;
            MessageBoxButton messageBoxButtons = MessageBoxButton.YesNo;
            MessageBoxImage messageBoxImage = MessageBoxImage.Exclamation;
            String messageBoxtext = String.Format(LocalizerStrings.LocalizeString("Default configuration is going to be set to %@, are you sure?", "Channel factory question"), channelAlias);
            result = MessageBox.Show(messageBoxtext, DSPDevice.GetDeviceName(), messageBoxButtons, messageBoxImage);
            if (result == MessageBoxResult.Yes) {
                Setup setup = DSPDevice.GetInstance().SelectedSetup;
                if (setup.areChangesAllowed())
                    DSPDevice.GetInstance().defaultConfigurationForChannel(myChannel);
                else
                    DSPDevice.GetInstance().defaultFreeConfigurationForChannel(myChannel);
            }
        }

        /// <summary>
        /// Removes this channel from its link after a Yes in the WPFCustomMessageBox dialog; the
        /// menu item is enabled only when the channel has a link neighbour.
        /// </summary>
        private void ChUnlink_Click(object sender, RoutedEventArgs e) {
            String channelAlias = myChannel.Alias != null ? myChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), myChannel.ChannelTag + 1);

            MessageBoxResult result;
            MessageBoxImage messageBoxImage = MessageBoxImage.Exclamation;
            String messageBoxtext = String.Format(LocalizerStrings.LocalizeString("Remove %@ from link?", "Remove %@ from link?"), channelAlias);
            MessageBoxButton messageBoxButtons = MessageBoxButton.YesNo;
            result = CustomMessageBox.Show(messageBoxtext, DSPDevice.GetDeviceName(), messageBoxButtons, messageBoxImage);
            if (result == MessageBoxResult.Yes) {
                DSPDevice.GetInstance().unlinkChannel(myChannel);
            }
        }

        /// <summary>
        /// Toggles the link between this channel and the picked one, using the same state the
        /// menu's check mark showed. An existing link leads to unlinking the picked channel;
        /// otherwise a three-button dialog offers linking with or without copying.
        /// </summary>
        private void ChLink_Click(object sender, RoutedEventArgs e) {
            MenuItem menuItemChannel = (MenuItem) sender;
            Int32 secondChannelTag = menuItemChannel.TabIndex;
            DSPDevice dspDevice = DSPDevice.GetInstance();
            ArrayList channels = dspDevice.Channels;
            Channel secondChannel = (Channel) channels[secondChannelTag];
            String secondChannelAlias = secondChannel.Alias != null ? secondChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), secondChannelTag + 1);
            String firstChannelAlias = myChannel.Alias != null ? myChannel.Alias : String.Format("{0} {1}", LocalizerStrings.LocalizeString("Channel", "Channel"), myChannel.ChannelTag + 1);

            MessageBoxResult result;
            MessageBoxImage messageBoxImage = MessageBoxImage.Exclamation;
            if (secondChannel.isChannelLinked(myChannel)) {
                String messageBoxtext = String.Format(LocalizerStrings.LocalizeString("Remove %@ from link?", "Remove %@ from link?"), secondChannelAlias);
                MessageBoxButton messageBoxButtons = MessageBoxButton.YesNo;
                result = CustomMessageBox.Show(messageBoxtext, DSPDevice.GetDeviceName(), messageBoxButtons, messageBoxImage);
                if (result == MessageBoxResult.Yes) {
                    // The call receives the picked channel, not this one.
                    dspDevice.unlinkChannel(secondChannel);
                }
            } else {
                String messageBoxtext = String.Format(LocalizerStrings.LocalizeString("Add link between %@ and %@?", "Add link between %@ and %@?"), firstChannelAlias, secondChannelAlias);
                // The three buttons map to Yes for copying the configuration too, No for just
                // linking, and Cancel for doing nothing.
                result = CustomMessageBox.ShowYesNoCancel(messageBoxtext, DSPDevice.GetDeviceName(), LocalizerStrings.LocalizeString("Copy configuration too", "Copy configuration too"), LocalizerStrings.LocalizeString("Just link", "Just link"), LocalizerStrings.LocalizeString("Cancel", "Cancel"), messageBoxImage);
                if (result == MessageBoxResult.Yes) {
                    // The last argument tells linkChannels whether to copy configuration; the
                    // picked channel is passed first and this channel second in both calls.
                    dspDevice.linkChannels(secondChannel, myChannel, true);
                } else if (result == MessageBoxResult.No) {
                    dspDevice.linkChannels(secondChannel, myChannel, false);
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs each redraw on this control's UI thread and blocks the raising
        /// thread until it finishes, so the handler works whichever thread DSPDevice raises the
        /// event on.
        /// </summary>
        private void DSPDevice_changeEvent(Object source, TypeChangeEnum change, System.Collections.Generic.Dictionary<String, Object> accessoryData) {
            var delegatePriority = System.Windows.Threading.DispatcherPriority.Normal;

            switch (change) {
            // Setup and channel selection, a configuration applied while connected, global mute,
            // unlink, parity and invert mono changes all redraw background, icon and title.
            case TypeChangeEnum.tccSelectedSetup:
            case TypeChangeEnum.PresetConfigurationSend:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateButton();
                    this.updateMuting();
                    this.updateTitle();
                }));
                break;
            case TypeChangeEnum.tccSelectedChannel:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateButton();
                    this.updateMuting();
                    this.updateTitle();
                }));
                break;
            case TypeChangeEnum.tccGlobalMute:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateButton();
                    this.updateMuting();
                    this.updateTitle();
                }));
                break;
            // Preset, channel mute and volume changes only touch the speaker icon.
            case TypeChangeEnum.tccSelectedPreset:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateMuting();
                }));
                break;
            case TypeChangeEnum.tccChannelMute:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateMuting();
                }));
                break;
            case TypeChangeEnum.tccChannelName:
                Dispatcher.Invoke(delegatePriority, new Action(() => this.updateTitle()));
                break;
            case TypeChangeEnum.tccChannelVolume:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateMuting();
                }));
                break;
            // A new link changes only the background variant.
            case TypeChangeEnum.tccChannelLinked:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateButton();
                }));
                break;
            case TypeChangeEnum.tccChannelUnLinked:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateButton();
                    this.updateMuting();
                    this.updateTitle();
                }));
                break;
            case TypeChangeEnum.tccChannelParity:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateButton();
                    this.updateMuting();
                    this.updateTitle();
                }));
                break;
            case TypeChangeEnum.tccChannelInvertMono:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateButton();
                    this.updateMuting();
                    this.updateTitle();
                }));
                break;
            // The remaining change types, except output type, leave the button as it is.
            case TypeChangeEnum.tccChannelDelay:
                break;
            case TypeChangeEnum.tccChannelProgram:
                break;
            case TypeChangeEnum.tccChannelSpeakerMetrics:
                break;
            case TypeChangeEnum.tccChannelIsolatorFinalFilters:
                break;
            case TypeChangeEnum.tccChannelSpeakerModels:
                break;
            case TypeChangeEnum.tccDidInvokedPreset:
                break;
            case TypeChangeEnum.tccChannelOutputType:
                Dispatcher.Invoke(delegatePriority, new Action(() => {
                    this.updateMuting();
                }));
                break;
            case TypeChangeEnum.tccNewRESset:
                break;
            }
        }

    }
}
