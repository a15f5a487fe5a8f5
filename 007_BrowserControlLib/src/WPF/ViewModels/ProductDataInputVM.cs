/*
 * The data input panel of a product's processes: per process the flow (editable for some products),
 * pressure drop, velocity and sound level with their unit labels, the adjustment (which can be locked
 * to keep it while the flow changes) and the sound label. The panel shows the first process given.
 * A flow typed in raises InputValueChanged; setData writes the calculated values without raising it.
 * Unknown process ids are ignored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BrowserControlLib.WPF.ViewModels
{
    public class ProductDataInputValueVM : CBaseViewModel
    {
        private string m_value = string.Empty;

        public string UnitLabel { get; set; }
        public bool IsEditable { get; set; }

        /// <summary>Raised when the value is set from the view.</summary>
        public event EventHandler ValueEdited;

        public string DataValue
        {
            get { return m_value; }
            set
            {
                m_value = value;
                OnPropertyChanged("DataValue");
                if (ValueEdited != null)
                    ValueEdited(this, EventArgs.Empty);
            }
        }

        internal void setValue(string value)
        {
            m_value = value;
            OnPropertyChanged("DataValue");
        }
    }

    public class ProductDataInputVM : CBaseViewModel
    {
        private class ProcessData
        {
            public ProductDataInputValueVM flow, dp, velocity, sound;
            public string soundLabel, adjustment = string.Empty;
            public bool adjustmentLocked;
        }

        private readonly Dictionary<int, ProcessData> m_processes = new Dictionary<int, ProcessData>();
        private readonly Dictionary<int, ProductDataInputValueVM> m_flows = new Dictionary<int, ProductDataInputValueVM>();
        private int m_shown = -1;
        private bool m_hasAdjustments, m_hasSoundData;

        public string TemplateName { get; set; }

        public event EventHandler InputValueChanged;

        public bool hasAdjustments
        {
            get { return m_hasAdjustments; }
            set { m_hasAdjustments = value; OnPropertyChanged("hasAdjustments"); }
        }

        public bool hasSoundData
        {
            get { return m_hasSoundData; }
            set { m_hasSoundData = value; OnPropertyChanged("hasSoundData"); }
        }

        public Dictionary<int, ProductDataInputValueVM> flows
        {
            get { return m_flows; }
        }

        public void initProcess(int processId, ProductDataInputValueVM flow, string soundLabel, ProductDataInputValueVM dp, ProductDataInputValueVM velocity, ProductDataInputValueVM sound)
        {
            m_processes[processId] = new ProcessData { flow = flow, dp = dp, velocity = velocity, sound = sound, soundLabel = soundLabel };
            m_flows[processId] = flow;
            flow.ValueEdited += (s, e) => { if (InputValueChanged != null) InputValueChanged(this, EventArgs.Empty); };
            if (m_shown < 0)
                m_shown = processId;
        }

        public bool isAdjustmentLocked(int processId)
        {
            ProcessData pd;
            return m_processes.TryGetValue(processId, out pd) && pd.adjustmentLocked;
        }

        public bool getAdjustment(int processId, out float adjustment)
        {
            ProcessData pd;
            adjustment = 0;
            return m_processes.TryGetValue(processId, out pd) && parse(pd.adjustment, out adjustment);
        }

        public bool getFlow(int processId, out float flow)
        {
            ProductDataInputValueVM vm;
            flow = 0;
            return m_flows.TryGetValue(processId, out vm) && parse(vm.DataValue, out flow);
        }

        public void setData(int processId, string qv, string dp, string velocity, string adjustment, string sound)
        {
            ProcessData pd;
            if (!m_processes.TryGetValue(processId, out pd))
                return;
            pd.flow.setValue(qv);
            pd.dp.setValue(dp);
            pd.velocity.setValue(velocity);
            pd.sound.setValue(sound);
            pd.adjustment = adjustment;
            if (processId == m_shown)
                OnPropertyChanged("Adjustment");
        }

        private static bool parse(string s, out float v)
        {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)
                || float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

        #region the process the panel shows

        private ProcessData shown
        {
            get { ProcessData pd; return m_processes.TryGetValue(m_shown, out pd) ? pd : null; }
        }

        public ProductDataInputValueVM Flow { get { return shown == null ? null : shown.flow; } }
        public ProductDataInputValueVM Dp { get { return shown == null ? null : shown.dp; } }
        public ProductDataInputValueVM Velocity { get { return shown == null ? null : shown.velocity; } }
        public ProductDataInputValueVM Sound { get { return shown == null ? null : shown.sound; } }
        public string SoundLabel { get { return shown == null ? string.Empty : shown.soundLabel; } }

        public string Adjustment
        {
            get { return shown == null ? string.Empty : shown.adjustment; }
            set
            {
                if (shown == null)
                    return;
                shown.adjustment = value;
                OnPropertyChanged("Adjustment");
                if (InputValueChanged != null)
                    InputValueChanged(this, EventArgs.Empty);
            }
        }

        public bool AdjustmentLocked
        {
            get { return shown != null && shown.adjustmentLocked; }
            set
            {
                if (shown != null)
                    shown.adjustmentLocked = value;
                OnPropertyChanged("AdjustmentLocked");
            }
        }

        #endregion
    }
}
