/*
 * COM-visible name and numeric value pair. The constructor is the only place either private field
 * is assigned, and both properties are getters, so values never change after construction.
 */
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    [
    ComVisible(true)
    ]
    public class aaTrendLimitValue
    {
        private string m_name;
        private double m_value;

        public aaTrendLimitValue(string name, double limitValue)
        {
            m_name = name;
            m_value = limitValue;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public double Value
        {
            get
            {
                return m_value;
            }
        }
    }
}
