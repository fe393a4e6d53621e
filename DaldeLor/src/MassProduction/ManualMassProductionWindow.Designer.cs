using System;
using System.Windows.Forms;
using DaldeLor.Logic;
using System.Collections.Generic;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Inputs;
using System.Collections;

namespace DaldeLor.MassProduction
{

    public class ManualMassProductionWindow : Form
    {
        public event ManualMassProductionWindowClosing closingEvent;

        private Button startupButton;
        private Label userOutputLabel;
        private CheckBox checkBoxV9;
        private CheckBox checkBoxV5;
        private CheckBox checkBoxV0;
        private CheckBox checkBoxUSB;
        private CheckBox checkBoxToslink;
        private CheckBox checkBoxOutput;
        private CheckBox checkBoxAnalog12;
        private CheckBox checkBoxAnalog34;
        private CheckBox checkBoxAnalog56;
        private Button nextButton;
        private Button resetButton;

        private int step = 0;

        private System.ComponentModel.IContainer components = null;

        public ManualMassProductionWindow()
        {
            this.InitializeComponent();
            DaldeLor.Logic.DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        private void ManualMassProductionWindow_Load(object sender, EventArgs e)
        {
            this.resetButton_Click(null, null);
            Connector.GetInstance().NotRemoveAll = true;
        }

        private void ManualMassProductionWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            Connector.GetInstance().NotRemoveAll = false;
            if (this.closingEvent != null)
                this.closingEvent(this);
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            startupButton.Enabled = true;
            nextButton.Enabled = false;

            step = 0;

            checkBoxV9.Checked = false;
            checkBoxV5.Checked = false;
            checkBoxV0.Checked = false;
            checkBoxUSB.Checked = false;
            checkBoxToslink.Checked = false;
            checkBoxOutput.Checked = false;
            checkBoxAnalog12.Checked = false;
            checkBoxAnalog34.Checked = false;
            checkBoxAnalog56.Checked = false;

            checkBoxV9.AutoCheck = false;
            checkBoxV5.AutoCheck = false;
            checkBoxV0.AutoCheck = false;
            checkBoxUSB.AutoCheck = false;
            checkBoxToslink.AutoCheck = false;
            checkBoxOutput.AutoCheck = false;
            checkBoxAnalog12.AutoCheck = false;
            checkBoxAnalog34.AutoCheck = false;
            checkBoxAnalog56.AutoCheck = false;

            checkBoxV9.Enabled = false;
            checkBoxV5.Enabled = false;
            checkBoxV0.Enabled = false;
            checkBoxUSB.Enabled = false;
            checkBoxToslink.Enabled = false;
            checkBoxOutput.Enabled = false;
            checkBoxAnalog12.Enabled = false;
            checkBoxAnalog34.Enabled = false;
            checkBoxAnalog56.Enabled = false;
        }

        private void startupButton_Click(object sender, EventArgs e)
        {
            userOutputLabel.Text = "Inializzazione in corso. Attendere";

            //mando volume a -24 e subwoofer a 0
            Dictionary<String, object> dict1 = new Dictionary<string, object>();
            dict1.Add("updateSlider", true);
            dict1.Add("notRemove", true);
            DSPDevice.GetInstance().changeMasterVolume(-24, dict1);


            Dictionary<String, object> dict2 = new Dictionary<string, object>();
            dict2.Add("updateSlider", true);
            dict2.Add("notRemove", true);
            DSPDevice.GetInstance().changeSubVolume(0, dict1);
            //invia configurazione al DSP

            Dictionary<String, object> jsonConf = DSPDevice.GetInstance().getConfigurationForManualMassProduction();

            int slot = DSPDevice.GetInstance().SelectedPreset;
            Setup setup = DSPDevice.GetInstance().SelectedSetup;

            Dictionary<String, object> dict = new Dictionary<string, object>();
            dict.Add("setup", setup);
            dict.Add("jsonConf", jsonConf);

            Command command = new Command(CommandType.KeepAliveCommand, dict);
            command.TypeChange = TypeChangeEnum.PresetConfigurationSend;

            if (Connector.Connected())
            {
                PresetConfigurationSender.SendJSONConfigurationToDSP(jsonConf);
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                DSPDevice.GetInstance().selectSetupForSlot(jsonConf, slot);
                DSPDevice.GetInstance().commandPosted(command);
            }
            

            if (Connector.Connected())
            {
                //cambiando tipo di messaggio con MassProductionStartup il DSP parte e poi rispedisce quel messaggio aggiornato in broadcast
                Command startupCommand = new Command(CommandType.KeepAliveCommand, null);
                startupCommand.TypeChange = TypeChangeEnum.MassProductionStartup;
                Connector.GetInstance().sendCommand(startupCommand);
            }
            else
                start();
        }

        private void start()
        {
            step = 0;
            startupButton.Enabled = false;
            nextButton.Enabled = true;

            userOutputLabel.Text = "STEP 1: Controllo alimentazione volume -9 dB. Premere AVANTI";
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            switch (step)
            {
                case 0:
                    userOutputLabel.Text = "Invio volume a -9 dB. Test superato?";
                    checkBoxV9.AutoCheck = true;
                    checkBoxV9.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxV9.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxV9.CheckedChanged += CheckBox_CheckedChanged;

                    Dictionary<String, object> dict = new Dictionary<string, object>();
                    dict.Add("updateSlider", true);
                    dict.Add("notRemove", true);
                    DSPDevice.GetInstance().changeMasterVolume(-18, dict);
                    break;
                case 1:
                    userOutputLabel.Text = "Invio volume a -5 dB. Test superato?";
                    checkBoxV5.AutoCheck = true;
                    checkBoxV5.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxV5.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxV5.CheckedChanged += CheckBox_CheckedChanged;

                    Dictionary<String, object> dict1 = new Dictionary<string, object>();
                    dict1.Add("updateSlider", true);
                    dict1.Add("notRemove", true);
                    DSPDevice.GetInstance().changeMasterVolume(-10, dict1);
                    break;
                case 2:
                    userOutputLabel.Text = "Invio volume a 0 dB. Test superato?";
                    checkBoxV0.AutoCheck = true;
                    checkBoxV0.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxV0.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxV0.CheckedChanged += CheckBox_CheckedChanged;

                    Dictionary<String, object> dict2 = new Dictionary<string, object>();
                    dict2.Add("updateSlider", true);
                    dict2.Add("notRemove", true);
                    DSPDevice.GetInstance().changeMasterVolume(0, dict2);
                    break;
                case 3:
                    userOutputLabel.Text = "Inviare segnale su USB. Test superato?";
                    checkBoxUSB.AutoCheck = true;
                    checkBoxUSB.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxUSB.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxUSB.CheckedChanged += CheckBox_CheckedChanged;

                    Dictionary<String, object> dict3 = new Dictionary<string, object>();
                    dict3.Add("updateSlider", true);
                    dict3.Add("notRemove", true);
                    DSPDevice.GetInstance().changeMasterVolume(-24, dict3);
                    Input input = (Input)DSPDevice.GetInstance().InputsList[1];
                    DSPDevice.GetInstance().setCurrentInput(input, input.InputRouting);
                    break;
                case 4:
                    userOutputLabel.Text = "Inviare segnale su Toslink. Test superato?";
                    checkBoxToslink.AutoCheck = true;
                    checkBoxToslink.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxToslink.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxToslink.CheckedChanged += CheckBox_CheckedChanged;

                    Input input2 = (Input)DSPDevice.GetInstance().InputsList[2];
                    DSPDevice.GetInstance().setCurrentInput(input2, input2.InputRouting);
                    break;
                case 5:
                    userOutputLabel.Text = "Verificare anche le singole uscite, lasciare i cavi su uscita 7 e 8. Test superato?";
                    checkBoxOutput.AutoCheck = true;
                    checkBoxOutput.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxOutput.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxOutput.CheckedChanged += CheckBox_CheckedChanged;

                    Dictionary<String, object> dict4 = new Dictionary<string, object>();
                    dict4.Add("updateSlider", true);
                    dict4.Add("notRemove", true);
                    DSPDevice.GetInstance().changeMasterVolume(-24, dict4);
                    Input input3 = (Input)DSPDevice.GetInstance().InputsList[0];
                    DSPDevice.GetInstance().setCurrentInput(input3, input3.InputRouting);
                    break;
                case 6:
                    userOutputLabel.Text = "Inviare segnale ingressi analogici canali 1 e 2. Test superato?";
                    checkBoxAnalog12.AutoCheck = true;
                    checkBoxAnalog12.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxAnalog12.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxAnalog12.CheckedChanged += CheckBox_CheckedChanged;

                    Input input4 = (Input)DSPDevice.GetInstance().InputsList[0];
                    DSPDevice.GetInstance().setCurrentInput(input4, input4.InputRouting);
                    break;
                case 7:
                    userOutputLabel.Text = "Inviare segnale ingressi analogici canali 3 e 4. Test superato?";
                    checkBoxAnalog34.AutoCheck = true;
                    checkBoxAnalog34.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxAnalog34.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxAnalog34.CheckedChanged += CheckBox_CheckedChanged;

                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 0, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 1, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 2, 100);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 3, 100);
                    break;
                case 8:
                    userOutputLabel.Text = "Inviare segnale ingressi analogici canali 5 e 7. Test superato?";
                    checkBoxAnalog56.AutoCheck = true;
                    checkBoxAnalog56.Enabled = true;
                    nextButton.Enabled = false;
                    checkBoxAnalog56.CheckedChanged -= CheckBox_CheckedChanged;
                    checkBoxAnalog56.CheckedChanged += CheckBox_CheckedChanged;

                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 2, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 3, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 4, 100);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 5, 100);
                    break;
                case 9:
                    //invio configurazione di default al DSP
                    int slot = DSPDevice.GetInstance().SelectedPreset;
                    Setup setup = DSPDevice.GetInstance().SelectedSetup;
                    Dictionary<String, object> jsonConf = DSPDevice.GetInstance().getDefaultJSONConfiguration();

                    Dictionary<String, object> dict5 = new Dictionary<string, object>();
                    dict5.Add("setup", setup);
                    dict5.Add("jsonConf", jsonConf);

                    Command command = new Command(CommandType.KeepAliveCommand, dict5);
                    command.TypeChange = TypeChangeEnum.DefaultConfiguration;

                    if (Connector.Connected())
                    {
                        PresetConfigurationSender.SendJSONConfigurationToDSP(jsonConf);
                        Connector.GetInstance().sendCommand(command);
                    }
                    else
                    {
                        DSPDevice.GetInstance().selectSetupForSlot(jsonConf, slot);
                        DSPDevice.GetInstance().commandPosted(command);
                    }

                    resetButton_Click(null, null);
                    break;
            }
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;
            checkbox.CheckedChanged -= CheckBox_CheckedChanged;
            checkbox.AutoCheck = false;

            if (step < 8)
            {
                step++;
                nextButton.Enabled = true;
                switch (step)
                {
                    case 1:
                        userOutputLabel.Text = "STEP 2: Controllo alimentazione volume -5 dB. Premere AVANTI";
                        break;
                    case 2:
                        userOutputLabel.Text = "STEP 3: Controllo alimentazione volume 0 dB. Premere AVANTI";
                        break;
                    case 3:
                        userOutputLabel.Text = "STEP 4: Controllo ingresso USB (Volume impostato su -12 dB). Premere AVANTI";
                        break;
                    case 4:
                        userOutputLabel.Text = "STEP 5: Controllo ingresso Toslink. Premere AVANTI";
                        break;
                    case 5:
                        userOutputLabel.Text = "STEP 6: Controllo uscite. Premere AVANTI";
                        break;
                    case 6:
                        //reset routing matrix degli ingressi analogici
                        AnalogInput analog = (AnalogInput)DSPDevice.GetInstance().InputsList[0];
                        ArrayList weights = analog.Weights;
                        for (int i = 0; i < weights.Count; i++)
                        {
                            ArrayList weight = (ArrayList)weights[i];
                            for (int j = 0; j < weight.Count; j++)
                            {
                                if ((int)weight[j] != 0)
                                {
                                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(i, j, 0);
                                }
                            }
                        }
                        //imposto a 100 i canali necessari
                        DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 0, 100);
                        DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 1, 100);

                        userOutputLabel.Text = "STEP 7: Controllo ingresso analogici canali 1 e 2. Premere AVANTI";
                        break;
                    case 7:
                        userOutputLabel.Text = "STEP 8: Controllo ingresso analogici canali 3 e 4. Premere AVANTI";
                        break;
                    case 8:
                        userOutputLabel.Text = "STEP 9: Controllo ingresso analogici canali 5 e 6. Premere AVANTI";
                        break;
                }
            }
            else
            {
                step++;
                userOutputLabel.Text = "Test concluso! Premere AVANTI per resettare la configurazione";
                nextButton.Enabled = true;
                Console.WriteLine("step " + step);
            }
        }

        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            switch (change)
            {
                case TypeChangeEnum.MassProductionStartup:
                    Invoke((MethodInvoker)delegate
                    {
                        start();
                    });
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DaldeLor.Logic.DSPDevice.GetInstance().changeEvent -= new DSPDevicetDataDidChange(DSPDevice_changeEvent);
            }
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.startupButton = new System.Windows.Forms.Button();
            this.userOutputLabel = new System.Windows.Forms.Label();
            this.checkBoxV9 = new System.Windows.Forms.CheckBox();
            this.checkBoxV5 = new System.Windows.Forms.CheckBox();
            this.checkBoxV0 = new System.Windows.Forms.CheckBox();
            this.checkBoxUSB = new System.Windows.Forms.CheckBox();
            this.checkBoxToslink = new System.Windows.Forms.CheckBox();
            this.checkBoxOutput = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog12 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog34 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog56 = new System.Windows.Forms.CheckBox();
            this.nextButton = new System.Windows.Forms.Button();
            this.resetButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // startupButton
            // 
            this.startupButton.Location = new System.Drawing.Point(15, 41);
            this.startupButton.Name = "startupButton";
            this.startupButton.Size = new System.Drawing.Size(75, 23);
            this.startupButton.TabIndex = 0;
            this.startupButton.Text = "Start";
            this.startupButton.UseVisualStyleBackColor = true;
            this.startupButton.Click += new System.EventHandler(this.startupButton_Click);
            // 
            // userOutputLabel
            // 
            this.userOutputLabel.AutoSize = true;
            this.userOutputLabel.Location = new System.Drawing.Point(12, 9);
            this.userOutputLabel.Name = "userOutputLabel";
            this.userOutputLabel.Size = new System.Drawing.Size(136, 13);
            this.userOutputLabel.TabIndex = 1;
            this.userOutputLabel.Text = "Avviare al procedura di test";
            // 
            // checkBoxV9
            // 
            this.checkBoxV9.AutoCheck = false;
            this.checkBoxV9.AutoSize = true;
            this.checkBoxV9.Location = new System.Drawing.Point(15, 70);
            this.checkBoxV9.Name = "checkBoxV9";
            this.checkBoxV9.Size = new System.Drawing.Size(183, 17);
            this.checkBoxV9.TabIndex = 2;
            this.checkBoxV9.Text = "Check alimentatore Volume -9 dB";
            this.checkBoxV9.UseVisualStyleBackColor = true;
            // 
            // checkBoxV5
            // 
            this.checkBoxV5.AutoCheck = false;
            this.checkBoxV5.AutoSize = true;
            this.checkBoxV5.Location = new System.Drawing.Point(15, 93);
            this.checkBoxV5.Name = "checkBoxV5";
            this.checkBoxV5.Size = new System.Drawing.Size(183, 17);
            this.checkBoxV5.TabIndex = 3;
            this.checkBoxV5.Text = "Check alimentatore Volume -5 dB";
            this.checkBoxV5.UseVisualStyleBackColor = true;
            // 
            // checkBoxV0
            // 
            this.checkBoxV0.AutoCheck = false;
            this.checkBoxV0.AutoSize = true;
            this.checkBoxV0.Location = new System.Drawing.Point(15, 116);
            this.checkBoxV0.Name = "checkBoxV0";
            this.checkBoxV0.Size = new System.Drawing.Size(180, 17);
            this.checkBoxV0.TabIndex = 4;
            this.checkBoxV0.Text = "Check alimentatore Volume 0 dB";
            this.checkBoxV0.UseVisualStyleBackColor = true;
            // 
            // checkBoxUSB
            // 
            this.checkBoxUSB.AutoCheck = false;
            this.checkBoxUSB.AutoSize = true;
            this.checkBoxUSB.Location = new System.Drawing.Point(15, 139);
            this.checkBoxUSB.Name = "checkBoxUSB";
            this.checkBoxUSB.Size = new System.Drawing.Size(124, 17);
            this.checkBoxUSB.TabIndex = 5;
            this.checkBoxUSB.Text = "Check ingresso USB";
            this.checkBoxUSB.UseVisualStyleBackColor = true;
            // 
            // checkBoxToslink
            // 
            this.checkBoxToslink.AutoCheck = false;
            this.checkBoxToslink.AutoSize = true;
            this.checkBoxToslink.Location = new System.Drawing.Point(15, 162);
            this.checkBoxToslink.Name = "checkBoxToslink";
            this.checkBoxToslink.Size = new System.Drawing.Size(136, 17);
            this.checkBoxToslink.TabIndex = 6;
            this.checkBoxToslink.Text = "Check ingresso Toslink";
            this.checkBoxToslink.UseVisualStyleBackColor = true;
            // 
            // checkBoxOutput
            // 
            this.checkBoxOutput.AutoCheck = false;
            this.checkBoxOutput.AutoSize = true;
            this.checkBoxOutput.Location = new System.Drawing.Point(15, 185);
            this.checkBoxOutput.Name = "checkBoxOutput";
            this.checkBoxOutput.Size = new System.Drawing.Size(88, 17);
            this.checkBoxOutput.TabIndex = 7;
            this.checkBoxOutput.Text = "Check uscite";
            this.checkBoxOutput.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog12
            // 
            this.checkBoxAnalog12.AutoCheck = false;
            this.checkBoxAnalog12.AutoSize = true;
            this.checkBoxAnalog12.Location = new System.Drawing.Point(15, 208);
            this.checkBoxAnalog12.Name = "checkBoxAnalog12";
            this.checkBoxAnalog12.Size = new System.Drawing.Size(181, 17);
            this.checkBoxAnalog12.TabIndex = 8;
            this.checkBoxAnalog12.Text = "Check ingresso analogico CH1-2";
            this.checkBoxAnalog12.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog34
            // 
            this.checkBoxAnalog34.AutoCheck = false;
            this.checkBoxAnalog34.AutoSize = true;
            this.checkBoxAnalog34.Location = new System.Drawing.Point(15, 231);
            this.checkBoxAnalog34.Name = "checkBoxAnalog34";
            this.checkBoxAnalog34.Size = new System.Drawing.Size(181, 17);
            this.checkBoxAnalog34.TabIndex = 9;
            this.checkBoxAnalog34.Text = "Check ingresso analogico CH3-4";
            this.checkBoxAnalog34.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog56
            // 
            this.checkBoxAnalog56.AutoCheck = false;
            this.checkBoxAnalog56.AutoSize = true;
            this.checkBoxAnalog56.Location = new System.Drawing.Point(15, 254);
            this.checkBoxAnalog56.Name = "checkBoxAnalog56";
            this.checkBoxAnalog56.Size = new System.Drawing.Size(181, 17);
            this.checkBoxAnalog56.TabIndex = 10;
            this.checkBoxAnalog56.Text = "Check ingresso analogico CH5-6";
            this.checkBoxAnalog56.UseVisualStyleBackColor = true;
            // 
            // nextButton
            // 
            this.nextButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.nextButton.Location = new System.Drawing.Point(96, 41);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 11;
            this.nextButton.Text = "Avanti";
            this.nextButton.UseVisualStyleBackColor = true;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // resetButton
            // 
            this.resetButton.Location = new System.Drawing.Point(12, 277);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(75, 23);
            this.resetButton.TabIndex = 12;
            this.resetButton.Text = "Reset";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // ManualMassProductionWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 306);
            this.Controls.Add(this.resetButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.checkBoxAnalog56);
            this.Controls.Add(this.checkBoxAnalog34);
            this.Controls.Add(this.checkBoxAnalog12);
            this.Controls.Add(this.checkBoxOutput);
            this.Controls.Add(this.checkBoxToslink);
            this.Controls.Add(this.checkBoxUSB);
            this.Controls.Add(this.checkBoxV0);
            this.Controls.Add(this.checkBoxV5);
            this.Controls.Add(this.checkBoxV9);
            this.Controls.Add(this.userOutputLabel);
            this.Controls.Add(this.startupButton);
            this.Name = "ManualMassProductionWindow";
            this.Text = "ManualMassProductionWindow";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ManualMassProductionWindow_FormClosing);
            this.Load += new System.EventHandler(this.ManualMassProductionWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
