/*
 * Holds the state of TFTP transfers with single remote endpoints and handles their timing. A
 * progress callback copies the byte count and percentage into the window's grid. One-shot timeouts
 * count down a retry budget read from the window's WaitT setting. Each timeout handler moves onto
 * the window's thread and then either re-arms itself after marking the row as waiting or, once the
 * budget is spent, marks the row timed out, disposes both timers and drops the endpoint from the
 * window's connection list. The client-side handler also resends an acknowledgement on each retry
 * and resets the get button.
 */
namespace TFTP_Server
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Carries a last-packet flag, a file name, a write file name and a 512-byte packet size.
    /// </summary>
    class client_server
    {
        public bool last_package = false;
        public string file_name = "";
        public int pack_size = 512;
        public string wrfilename = "File";
    }

    /// <summary>
    /// One transfer with one remote endpoint; the timer callbacks below read and change its public
    /// fields, and the object itself is handed to the window when an acknowledgement is resent.
    /// </summary>
    public class client
    {
        public bool work = true;
        /// <summary>
        /// 516 bytes fits a TFTP data packet: a 4-byte header plus a 512-byte block.
        /// </summary>
        public byte[] buffer = new byte[516];
        /// <summary>
        /// Grid row of this transfer; -1 means no row, and timeout_Callback and TimerProc_client do
        /// nothing while it stays -1.
        /// </summary>
        public int tableind = -1;
        public int connind = 0;
        /// <summary>
        /// Packets counted so far; both the served byte count and the resent acknowledgement number
        /// come from it.
        /// </summary>
        public int pack_ind = 0;
        public int oldtableind = -1;
        public int first_server = 0;
        public int first_client = 0;
        public int pack_size = 512;
        public string rdfilename = "File";
        public string wrfilename = "File";
        /// <summary>
        /// Retries left before the transfer is declared timed out; each expired timeout takes one
        /// off.
        /// </summary>
        public int retrys = 0;
        /// <summary>
        /// Only set, never cleared, in this class.
        /// </summary>
        public bool retry = false;
        public string served = "0 bytes";
        public string percent = "0%";
        /// <summary>
        /// Cleared when retries run out; after that, progress updates stop and a pending timeout
        /// only disposes timers.
        /// </summary>
        public bool alive = true;
        public FileStream wr = null;
        public FileStream rd = null;
        public long packages = 0;
        public long size;
        public bool isclient = false;
        public bool read = false;
        public bool error_read = false;
        /// <summary>
        /// Starts as the static any-address endpoint below until the constructor replaces it; it is
        /// also the key removed from the window's connection list on timeout.
        /// </summary>
        public EndPoint tmpRemote = endclient;
        public TFTPWindow twindow;
        public DataGridView dg;
        public int limit_exceeded = 0;
        /// <summary>
        /// timeout is the one-shot retry timer and is disposed together with timer when the
        /// transfer ends; readtimer is disposed by the two read timer methods.
        /// </summary>
        public System.Threading.Timer timer = null;
        public System.Threading.Timer timeout = null;
        public System.Threading.Timer readtimer = null;
        public static IPEndPoint endclient = new IPEndPoint(IPAddress.Parse("0.0.0.0"), 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="client"/> class.
        /// </summary>
        /// <param name="tmpRemote">The temporary remote.</param>
        /// <param name="tftpwin">The tftpwin.</param>
        public client(EndPoint tmpRemote, TFTPWindow tftpwin)
        {
            dg = tftpwin.DS;
            this.tmpRemote = tmpRemote;
            twindow = tftpwin;
            // WaitT is the number of one-second retries, so a value of 3 allows three re-arms, and
            // the fourth expiry times out.
            retrys = Convert.ToInt32(tftpwin.get_element("WaitT"));
        }

        /// <summary>
        /// Timeouts the timer_ callback.
        /// </summary>
        /// <param name="state">The state.</param>
        public void timeout_Callback(Object state)
        {
            // Skips the update once the window's list was cleared, the transfer has ended, or no
            // row is assigned.
            if (!twindow.clearpressed && alive && tableind != -1)
            {
                Object[] obj = new Object[3];
                // Counts bytes as pack_ind times pack_size, so 40 packets of 512 show 20480 bytes.
                served = (pack_ind * pack_size).ToString() + " bytes";
                if (!isclient)
                {
                    // Percent is the bytes counted so far (pack_ind times pack_size) over size,
                    // with the 100L factor forcing the product into long arithmetic. For example,
                    // 40 packets of 512 bytes against a 40960-byte file gives 20480 * 100 / 40960
                    // = 50 %. An empty file (size zero) shows 0 %.
                    percent = (size == 0 ? 0 : ((pack_ind * pack_size) * 100L) / size).ToString() + " %";
                }
                else
                {
                    // The client path shows ??? rather than a percentage.
                    percent = "???";
                }
                obj[0] = tmpRemote;
                obj[1] = served;
                obj[2] = percent;
                // Any failure while refreshing the grid is ignored, so this callback does not
                // throw.
                try
                {
                    if (!isclient)
                        twindow.RefreshDG(obj);
                    else
                        twindow.RefreshDG_Client(obj);
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void StartTimer()
        {
            if (timeout != null)
                timeout.Dispose();
            // The single-argument Timer constructor passes the timer itself as the callback state,
            // which TimerProc casts back; a due time of 1000 and a period of 0 make it fire once
            // after one second.
            timeout = new System.Threading.Timer(new TimerCallback(TimerProc));
            timeout.Change(1000, 0);
        }

        /// <summary>
        /// Starts the timer_client.
        /// </summary>
        public void StartTimer_client()
        {
            if (timeout != null)
                timeout.Dispose();
            // Same one-second one-shot arming as StartTimer, but expiry goes to TimerProc_client.
            timeout = new System.Threading.Timer(new TimerCallback(TimerProc_client));
            timeout.Change(1000, 0);
        }

        /// <summary>
        /// Timers the proc.
        /// </summary>
        /// <param name="state">The state.</param>
        private void TimerProc(object state)
        {
            // The retries write on the window's lists, so they run on the window's thread
            if (twindow.InvokeRequired)
            {
                // Invoke waits until the handler has run on the window's thread, and the
                // pool-thread call then returns without doing the work twice.
                twindow.Invoke(new TimerCallback(TimerProc), new object[] { state });
                return;
            }
            if (alive)
            {
                // Local copy of the expired timer taken from the state; it hides the field, which
                // the else branch below disposes instead.
                System.Threading.Timer timeout = (System.Threading.Timer)state;
                if (retrys != 0)
                {
                    retry = true;
                    retrys--;
                    if (!twindow.clearpressed && twindow.DS.Rows.Count > 0)
                    {
                        twindow.DS[0, tableind].Value = CommandBar.Waiting;
                        // The count shown is the value before the decrement: with WaitT 3 the row
                        // reads Waiting... 3, then 2, then 1, while the log shows 2, 1, 0.
                        twindow.DS[3, tableind].Value = "Waiting... " + (retrys + 1).ToString();
                    }
                    twindow.AddtextLog("Waiting for connection " + tmpRemote.ToString() + " ... " + retrys.ToString());
                    StartTimer();
                }
                else
                {
                    // Retries are exhausted; clearing alive also stops timeout_Callback from
                    // refreshing this row.
                    alive = false;
                    timer.Dispose();
                    if (!twindow.clearpressed && twindow.DS.Rows.Count > 0)
                    {
                        twindow.DS[0, tableind].Value = CommandBar.Error;
                        twindow.DS[3, tableind].Value = "Timed Out";
                    }
                    timeout.Dispose();
                    twindow.AddtextLog("Connection " + tmpRemote.ToString() + " timed out.");
                    twindow.check_BCancel();
                    // Dropping the endpoint from the window's connection list is the last step.
                    twindow.connex.Remove(tmpRemote);
                }
            }
            else
            {
                // The transfer already ended, so a late expiry only releases both timers.
                timeout.Dispose();
                timer.Dispose();
            }
        }

        /// <summary>
        /// Times the proc_client.
        /// </summary>
        /// <param name="state">The state.</param>
        private void TimerProc_client(object state)
        {
            // The retries write on the window's lists, so they run on the window's thread
            if (twindow.InvokeRequired)
            {
                twindow.Invoke(new TimerCallback(TimerProc_client), new object[] { state });
                return;
            }
            if (alive)
            {
                // Unlike the server handler, nothing happens until a grid row has been assigned.
                if (tableind != -1)
                {
                    System.Threading.Timer timeout = (System.Threading.Timer)state;
                    if (retrys != 0)
                    {
                        retry = true;
                        retrys--;

                        if (!twindow.clearpressed && twindow.DGClient.Rows.Count > 0)
                        {
                            twindow.DGClient[0, tableind].Value = CommandBar.Waiting;
                            twindow.DGClient[3, tableind].Value = "Waiting... " + (retrys + 1).ToString();
                        }
                        twindow.AddtextLog("Waiting for server " + tmpRemote.ToString() + " ... " + retrys.ToString());

                        // Resends the acknowledgement for the current packet number before
                        // re-arming, passing this transfer and 0 as the last argument.
                        twindow.generateack(pack_ind, this, 0);
                        StartTimer_client();
                    }
                    else
                    {
                        alive = false;
                        timer.Dispose();
                        if (!twindow.clearpressed && twindow.DGClient.Rows.Count > 0)
                        {
                            twindow.DGClient[0, tableind].Value = CommandBar.Error;
                            twindow.DGClient[3, tableind].Value = "Timed Out";
                        }
                        timeout.Dispose();
                        twindow.AddtextLog("Connection " + tmpRemote.ToString() + " timed out.");
                        twindow.check_BCancel_Client();
                        if (!twindow.sclosed)
                        {
                            // The get button follows the options mode: receive enables it,
                            // transmit disables it, and with neither selected it is enabled; this
                            // is skipped when sclosed is set.
                            if (twindow.Optionswindow.RBRec.Checked)
                            {
                                twindow.enable_get_button();
                            }
                            else if (twindow.Optionswindow.RBTrans.Checked)
                            {
                                twindow.disable_get_button();
                            }
                            else
                            {
                                twindow.enable_get_button();
                            }
                        }
                        twindow.connex.Remove(tmpRemote);
                    }
                }
            }
            else
            {
                // This path null-checks both timers before disposing them, then applies the same
                // button reset as on timeout.
                if (timeout != null)
                    timeout.Dispose();
                if (timer != null)
                    timer.Dispose();
                if (!twindow.sclosed)
                {
                    if (twindow.Optionswindow.RBRec.Checked)
                    {
                        twindow.enable_get_button();
                    }
                    else if (twindow.Optionswindow.RBTrans.Checked)
                    {
                        twindow.disable_get_button();
                    }
                    else
                    {
                        twindow.enable_get_button();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the read_timer.
        /// </summary>
        /// <param name="state">The state.</param>
        public void StartRead_timer(Object state)
        {
            if (readtimer != null)
                readtimer.Dispose();
            // Its Object parameter matches the TimerCallback shape. Both this method and
            // StopRead_timer set read to true, and error_read tells which one ran: true here,
            // false from StopRead_timer.
            error_read = true;
            read = true;
        }

        /// <summary>
        /// Stops the read_timer.
        /// </summary>
        public void StopRead_timer()
        {
            if (readtimer != null)
                readtimer.Dispose();
            error_read = false;
            read = true;
        }
    }
}
