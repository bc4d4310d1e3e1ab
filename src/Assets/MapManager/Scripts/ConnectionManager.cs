/*
 * Finds a host on the local network by listening for a UDP broadcast beacon, then gives its
 * address to the ROS connector. Start opens a UdpClient on localPort and runs CheckBeacon on a
 * background thread. When the expected beacon text arrives, that thread stores the sender's
 * address in norvilinIP and sets foundNorvilin. Update, on the main thread, sees the flag change
 * and calls OnFoundNorvilin, so the Text and RosConnector are touched only from Unity's main
 * thread. A button handler also sends an HTTP GET to port 9000 of the found host to restart a
 * launch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class ConnectionManager : MonoBehaviour
{
    private int localPort = 20591;
    static UdpClient udp;
    private Thread beaconThread;
    public string norvilinIP = string.Empty;
    public bool foundNorvilin = false;
    private string beaconMessage = "norvilin is here!";
    [SerializeField] private RosConnector rosconnector;
    [SerializeField] Text displayMessage;

    private void Start()
    {
        udp = new UdpClient(localPort);
        beaconThread = new Thread(CheckBeacon);
        beaconThread.Start();
    }

    private void OnApplicationQuit()
    {
        if(beaconThread != null)
        {
            beaconThread.Abort();
        }
    }

    /// <summary>
    /// Records the flag value already handled, so OnFoundNorvilin runs once. foundNorvilin is never
    /// cleared in this class, so discovery happens at most once per run.
    /// </summary>
    private bool lastFound = false;
    // Update is called once per frame
    void Update()
    {
        if(!lastFound && foundNorvilin)
        {
            OnFoundNorvilin();
            lastFound = foundNorvilin;
        }    
    }

    /// <summary>
    /// Blocks on Receive for each datagram and ASCII-decodes it. Only the first exact match of
    /// beaconMessage records the sender's address. The one-second sleep after every datagram limits
    /// the loop to one message per second.
    /// </summary>
    private void CheckBeacon()
    {
        while(true)
        {
            IPEndPoint endPoint = null;
            byte[] buffer = udp.Receive(ref endPoint);
            string msg = Encoding.ASCII.GetString(buffer);       
            if(!foundNorvilin && msg.Equals(beaconMessage))
            {
                norvilinIP = endPoint.Address.ToString();
                foundNorvilin = true;
            }
            Thread.Sleep(1000);
        }

    }

    private void OnFoundNorvilin()
    {
        Debug.Log("Found Norvilin at:" + norvilinIP);
        displayMessage.text = "发现Norvilin\nIP:" + norvilinIP;
        rosconnector.ip = norvilinIP;
    }

    
    public void OnBtnEmegryClick()
    {
        Debug.Log("OnBtnEmergyClick");
        StartCoroutine(RestartBaseLaunch());
    }

    /// <summary>
    /// Coroutine that yields on the WWW request until it finishes, then logs the response body and
    /// either the data or the error. The host part of the URL is whatever norvilinIP holds when the
    /// button is pressed.
    /// </summary>
    IEnumerator RestartBaseLaunch()
    {
        string url = "http://" + norvilinIP + ":9000/task?cmd=restart&launch=createmap";
        Debug.Log("get url:" + url);
        WWW request = new WWW(url);
        yield return request;
        Debug.Log(request.text);
        if(request.error == null)
        {
            Debug.Log("WWW Ok!: " + request.data);
        }else
        {
            Debug.Log("WWW Error: " + request.error);
        }
    }
}
