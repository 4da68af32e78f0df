/*
 * Wraps a serial-port barcode reader driven through the csp2 calls, treating any negative return
 * code as failure and throwing ElbetoScannerException. FindPort can pick a port, Port must be set
 * before Connect, and Connect both opens the link and downloads every stored barcode into
 * Barcodes. Connected toggles through Connect and Disconnect, and ClearBarcodes needs an open
 * link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
namespace NordeLor
{
    public class Scanner  
    {
        int         f_port      = -1;
        bool        f_connected = false;
        public List<String> Barcodes {
            get {
                return f_barcodes;
            }
        }
        List<String>
        f_barcodes = new List<String>();
#region findport
        /// <summary>
        /// Returns the first port numbered 3 or higher where Init and GetSystemStatus both succeed,
        /// calling Restore to release it first; 0 means no port answered. For example "COM5" gives
        /// "5" and then 5.
        /// </summary>
        static public int FindPort()
        {
            String[] ports = SerialPort.GetPortNames();
            for ( int i = 0; i < ports.Length; ++i )
            {
                String pname      = ports[i];
                // sollte immer COM<n> sein:
                String sPortNr    = pname.Substring(3);
                // A name whose tail is not digits makes Convert.ToInt32 throw, which ends the
                // search.
                int    portnr     = Convert.ToInt32( sPortNr );
                if ( portnr < 3 )
                    continue;
                int code = Opticon.csp2.Init( portnr );
                if ( code < 0 )
                    continue;
                code = Opticon.csp2.GetSystemStatus();
                if ( code < 0 )
                {
                    Opticon.csp2.Restore();
                    continue;
                }
                Opticon.csp2.Restore();
                return portnr;
            }
            return 0;
        } // FindPort
#endregion findport
#region properties
        /// <summary>
        /// Starts at -1 and is not checked, so Connect uses whatever value is set.
        /// </summary>
        public int Port
        {
            get { return f_port; }
            set { f_port = value; }
        }
        public bool Connected
        {
            get
            {
                return f_connected;
            }
            // Acts only on a change of state, so setting true while connected does not re-read
            // barcodes.
            set
            {
                if ( value )
                {
                    if ( ! f_connected )
                        Connect();
                }
                else
                {
                    if ( f_connected )
                        Disconnect();
                }
            }
        }
#endregion properties
        public void Connect()
        {
            int code = Opticon.csp2.Init( f_port );
            // Set false before the checks, so a failed attempt leaves the scanner marked
            // disconnected.
            f_connected = false;
            if ( code < 0 )
                throw new ElbetoScannerException("Unable to connect scanner on port "+f_port);
            code = Opticon.csp2.GetSystemStatus();
            if ( code < 0 )
            {
                Opticon.csp2.Restore();
                throw new ElbetoScannerException("Unable to get System-Status on port "+f_port);
            }
            f_connected = true;
            // Barcodes are read only here, so the list shows the device contents as of the last
            // Connect.
            get_data();
        }// Connect
        public void Disconnect()
        {
            if ( f_connected )
            {
                // If Restore fails the flag stays true, so Disconnect can be tried again.
                if ( Opticon.csp2.Restore() >= 0 )
                    f_connected = false;
                else
                    throw new ElbetoScannerException("Unable to reset scanner on port "+f_port);
            }
        }// Disconnect
        public void ClearBarcodes()
        {
            if ( ! f_connected )
                throw new ElbetoScannerException("Unable to ClearBarcodes while not connected port="+f_port);
            // Clears the data held on the device; the downloaded Barcodes list is left unchanged.
            int code = Opticon.csp2.ClearData();
            if ( code < 0 )
                throw new ElbetoScannerException("Unable to ClearBarcodes while not connected port="+f_port);
        }
        #region privatestuff
        private string get_barcode( int satznr )
        {
            Opticon.csp2.BarCodeDataPacket barData;
            int code = Opticon.csp2.GetPacket( out barData, satznr );
            if ( code < 0 )
                throw new ElbetoScannerException("Unable to read packet "+satznr+" from port "+f_port);
            return barData.strBarData;
        }
        private void get_data()
        {
            // Emptied first, so a failed read leaves the list empty or holding only packets read
            // before the error. If ReadData returns 3, packets 0, 1 and 2 are fetched in order.
            f_barcodes.Clear();
            int num = Opticon.csp2.ReadData();
            if ( num < 0 )
                throw new ElbetoScannerException("Unable to read data from port "+f_port);
            for ( int i = 0; i < num; ++i )
            {
                f_barcodes.Add( get_barcode( i ) );
            }
        }
        #endregion privatestuff
    }
}
