using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RecommenderSystem.GUI
{
    /// <summary>
    /// Evaluates the split in the typed folder and shows precision and recall of every method at
    /// every list length
    /// </summary>
    public partial class Main : Form
    {
        public Main()
        {
            InitializeComponent();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            dgvResults.Rows.Clear();

            // An empty box is taken as a missing folder
            Dictionary<int, Dictionary<string, Dictionary<string, double>>> dResults = null;
            if (txtFolder.Text.Trim() != "")
                dResults = Program.TestRecommender(txtFolder.Text.Trim());

            if (dResults == null)
            {
                MessageBox.Show("The folder is missing, or its Train.txt or Test.txt has no users.", Text);
                return;
            }

            foreach (KeyValuePair<int, Dictionary<string, Dictionary<string, double>>> kvpLength in dResults)
                foreach (KeyValuePair<string, Dictionary<string, double>> kvpMethod in kvpLength.Value)
                    dgvResults.Rows.Add(kvpLength.Key, kvpMethod.Key, kvpMethod.Value["Precision"], kvpMethod.Value["Recall"]);
        }
    }
}
