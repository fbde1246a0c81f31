/*
 * Static helpers for a WPF editor that work only on their arguments and share no state. They find
 * the grid row, data item or tree container under a point. They size a DIB from bit counts and
 * check typed text-box input against numeric limits. They map Modbus data types to M-Bus types and
 * byte lengths and turn a parity letter into a Parity value. They validate branch-node properties
 * for register bounds and duplicate values, and these checks return arrays of invalid-property
 * records that are empty when nothing is wrong.
 */
namespace FenneRa
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.IO.Ports;
    using System.Reflection;
    using Velnoza.Wpf.Localization;
    using System.ComponentModel;

    public static class Functions
    {
        /// <summary>
        /// Lets callers pass a method such as a mouse event's GetPosition, so RowIndex can get the
        /// point relative to each row in turn.
        /// </summary>
        public delegate Point GetPosition(IInputElement element);
        public delegate bool TryParseHandler<T>(string text, out T result);

        public static Image CreateImage(Uri uri)
        {
            return new Image
            {
                Source = new BitmapImage(uri)
            };
        }

        #region ItemAt

        /// <summary>
        /// Walks the items in order and returns the index of the first row whose descendant bounds
        /// contain the point; it returns -1 if no row matches.
        /// </summary>
        public static int RowIndex(GetPosition position, DataGrid dataGrid)
        {
            for (int i = 0; i < dataGrid.Items.Count; i++)
            {
                DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                // Rows whose container has not been generated, for example virtualized rows, have
                // no visual and are skipped.
                if (row == null)
                {
                    continue;
                }
                Rect bounds = VisualTreeHelper.GetDescendantBounds(row);
                Point relativePosition = position.Invoke(row);

                if (bounds.Contains(relativePosition))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the hit element's DataContext only when that element is a FrameworkElement and
        /// its DataContext is a T; otherwise it returns default(T).
        /// </summary>
        public static T ItemAtLocation<T>(Visual visual, Point location)
        {
            T result = default(T);
            HitTestResult hit = VisualTreeHelper.HitTest(visual, location);
            if (hit != null && hit.VisualHit is FrameworkElement)
            {
                FrameworkElement frameworkElement = hit.VisualHit as FrameworkElement;
                if (frameworkElement.DataContext is T)
                {
                    result = (T)frameworkElement.DataContext;
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the container of an item by reference, first at this level and then depth-first
        /// through generated TreeViewItem children.
        /// </summary>
        public static T SearchForItem<T>(ItemCollection items, ItemContainerGenerator generator, object item)
        {
            object result = null;
            bool found = false;
            foreach (object obj in items)
            {
                if (obj == item)
                {
                    result = generator.ContainerFromItem(obj);
                    found = true;
                    break;
                }
            }
            // If the item matched at this level but its container was not generated, found is
            // still true, so no recursion happens and the result is null.
            if (!found)
            {
                foreach (object obj in items)
                {

                    TreeViewItem treeViewItem = generator.ContainerFromItem(obj) as TreeViewItem;
                    if (treeViewItem != null)
                    {
                        result = SearchForItem<T>(treeViewItem.Items, treeViewItem.ItemContainerGenerator, item);
                    }
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return (T)result;
        }

        #endregion ItemAt

        #region Bits/bytes methods

        /// <summary>
        /// Counts the bit positions up to the highest set bit: 5 (binary 101) gives 3, 1 gives 1, 0
        /// gives 0, and the loop stops at 64.
        /// </summary>
        private static int nBits(ulong value)
        {
            int nBits = 0;

            for (nBits = 0; nBits < 64; nBits++)
            {
                if (value == 0)
                {
                    break;
                }
                value = (value >> 1);
            }
            return nBits;
        }

        private static int Max(int value1, int value2)
        {
            return (value1 > value2) ? value1 : value2;
        }

        public static int DibLength(byte function, byte dataField, ulong storage, uint tariff, uint subUnit)
        {
            // Maximun number of bits needed for DIF, DIFE and VIF/VIFE combinations
            int difBytes;
            int difeBytes;
            int vifeBytes;

            // The storage needs one bit fewer than its bit count; storage 5 gives 2, while storage
            // 0 gives -1.
            difBytes = nBits(storage) - 1;
            difeBytes = nBits(tariff) * 2;
            vifeBytes = nBits(subUnit) * 4;
            // Takes the largest of the three bit needs and rounds up to whole groups of four. For
            // example, storage 5 gives 2, tariff 1 gives 2 and subUnit 3 gives 8, so the largest
            // is 8 and (8 + 3) / 4 = 2.
            difBytes = (Max(difBytes, Max(difeBytes, vifeBytes)) + 3) / 4;

            // Adds one for the leading DIF byte, so the example above returns 3, and all-zero
            // inputs return 0 + 1 = 1.
            return difBytes + 1;
        }
        #endregion Bits/bytes methods


        public static bool WithinLimits(ulong value, ulong min, ulong max)
        {
            // Both bounds are inclusive.
            return (value >= min && value <= max);
        }

        public static bool CheckTextBoxInput<T>(TextBox textBox, TextCompositionEventArgs tce, TryParseHandler<T> tryParse, ulong min, ulong max)
        {
            // Builds the text as it would read once the typed text replaces the current selection,
            // so the check runs before the box changes.
            string currentText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, tce.Text);

            T t;
            bool parsed = tryParse(currentText, out t);

            if (parsed)
            {
                // The parsed value goes back through its string form to a ulong so that
                // WithinLimits can compare it for any T.
                ulong value = ulong.Parse(t.ToString());
                parsed = WithinLimits(value, min, max);
            }

            return parsed;
        }

        /// <summary>
        /// The signed, unsigned and MOD variants of each width map to the same M-Bus type, and any
        /// unlisted type falls back to INT16.
        /// </summary>
        public static MBusDataTypes ModbusToMBus(ModbusDataTypes dataType)
        {
            switch (dataType)
            {
                case ModbusDataTypes.INT16:
                case ModbusDataTypes.UINT16:
                    return MBusDataTypes.INT16;
                case ModbusDataTypes.INT32:
                case ModbusDataTypes.UINT32:
                case ModbusDataTypes.MOD32:
                    return MBusDataTypes.INT32;
                case ModbusDataTypes.INT48:
                case ModbusDataTypes.UINT48:
                case ModbusDataTypes.MOD48:
                    return MBusDataTypes.INT48;
                case ModbusDataTypes.INT64:
                case ModbusDataTypes.UINT64:
                case ModbusDataTypes.MOD64:
                    return MBusDataTypes.INT64;
                case ModbusDataTypes.FLOAT:
                    return MBusDataTypes.FLOAT;
            }
            return MBusDataTypes.INT16;
        }

        /// <summary>
        /// Gives the byte length of each type; any other type gives 0.
        /// </summary>
        public static int ObjectDataLength(MBusDataTypes dataType)
        {
            switch (dataType)
            {
                case MBusDataTypes.INT16:
                    return 2;
                case MBusDataTypes.INT32:
                    return 4;
                case MBusDataTypes.FLOAT:
                    return 4;
                case MBusDataTypes.INT48:
                    return 6;
                case MBusDataTypes.INT64:
                    return 8;
            }
            return 0;
        }

        // translates parity string into System.IO.Ports.Parity enum
        public static Parity CharToParity(string c)
        {
            // Matching is exact and case-sensitive, so "n" or "None" reach the default.
            switch (c)
            {
                case "N": return Parity.None;
                case "O": return Parity.Odd;
                case "E": return Parity.Even;
                case "M": return Parity.Mark;
                case "S": return Parity.Space;

            }
            return Parity.None; // force none if problems :}
        }

        /// <summary>
        /// Reads the named property through TypeDescriptor and parses its string form as a ulong.
        /// JBus flags values above 65535 and Modbus flags 0, each with a localized error text.
        /// Other protocols are not checked, so the array holds at most one entry.
        /// </summary>
        public static InvalidProperty[] CheckRegisterOutsideBoundaries(BranchNode branch, Protocol protocol, string propertyName)
        {
            List<InvalidProperty> invalidProperties = new List<InvalidProperty>();
            PropertyDescriptor registerProperty = TypeDescriptor.GetProperties(branch.Properties).Find(propertyName, false);
            ulong value = ulong.Parse(registerProperty.GetValue(branch.Properties).ToString());

            if (protocol == Protocol.JBus && value > 65535)
            {

                InvalidProperty invalidProperty = new ErroredProperty(branch.Properties, propertyName, ResourceLanguageHandler.getValue(2610));
                invalidProperties.Add(invalidProperty);

            }
            else if (protocol == Protocol.Modbus && value < 1)
            {

                InvalidProperty invalidProperty = new ErroredProperty(branch.Properties, propertyName, ResourceLanguageHandler.getValue(2611));
                invalidProperties.Add(invalidProperty);

            }
            return invalidProperties.ToArray();
        }

        /// <summary>
        /// Reads the named property from each child's Properties by reflection.
        /// </summary>
        public static InvalidProperty[] CheckForDuplication<T>(string propertyName, BranchNode parent, string errorText)
        {
            List<InvalidProperty> invalidProperties = new List<InvalidProperty>();
            Dictionary<T, BranchNode> nodes = new Dictionary<T, BranchNode>();
            Dictionary<T, List<BranchNode>> duplicates = new Dictionary<T, List<BranchNode>>();

            // find all nodes with the value 
            foreach (BranchNode node in parent.Branches)
            {
                BaseProperties bp = node.Properties;
                T value = (T)bp.GetType().GetProperty(propertyName).GetValue(bp, null);
                // The first node seen with a value stays in nodes, and each later node with the
                // same value goes to that value's duplicate list.
                if (nodes.ContainsKey(value))
                {
                    if (!duplicates.ContainsKey(value))
                    {
                        duplicates.Add(value, new List<BranchNode>());
                    }
                    duplicates[value].Add(node);
                }
                else
                {
                    nodes.Add(value, node);
                }
            }

            // Create invalid properties
            foreach (T value in duplicates.Keys)
            {
                BranchNode original = nodes[value];
                InvalidProperty invalidProperty = new WarnedProperty(original.Properties, propertyName, errorText);
                invalidProperties.Add(invalidProperty);
                foreach (BranchNode duplicate in duplicates[value])
                {
                    invalidProperty = new WarnedProperty(duplicate.Properties, propertyName, errorText);
                    invalidProperties.Add(invalidProperty);
                }
            }

            return invalidProperties.ToArray();
        }

        /// <summary>
        /// Returns true when the new value differs from the current one. object.Equals compares
        /// boxed values by value and treats two nulls as equal.
        /// </summary>
        public static bool NewValueForProperty(object owner, PropertyInfo property, object newValue)
        {
            object originalValue = property.GetValue(owner, null);
            return !object.Equals(originalValue, newValue);
        }
    }
}
