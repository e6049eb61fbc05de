/*
 * Keeps the connected TCP clients in a list, wraps each one in a Client and routes its requests
 * through c_OnClientRequest. A logoff request disconnects and removes that client, then renumbers
 * the rest. Every other request is raised again through OnClientRequest with the same arguments.
 * Alert sends focus or scan data to each client in the list. The int client argument used by
 * requests and by SendResponse is a position in that list, and each Client's Id is kept equal to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace EtherHoundServer
{
    public delegate void ClientRequestHandler(Object sender, int client, byte request, byte[] data, UInt32 len);

    public class ClientCommand
    {
        public ClientCommand()
        {
        }

        private List<Client> ClientList = new List<Client>();
        int Count;

        public void AddClient(TcpClient tc)
        {
            Client c = new Client(tc);
            c.OnClientRequest += new ClientRequestHandler(c_OnClientRequest);
            c.Engage();

            // Id is the count before Add, so it equals the new client's index; with two clients
            // connected, the third gets Id 2.
            c.Id = ClientList.Count;
            ClientList.Add(c);
        }

        void c_OnClientRequest(object sender, int client, byte request, byte[] data, uint len)
        {
            int count = 0;
            switch (request)
            {
                case (byte)Client.Request.LOGOFF :
                    ClientList[client].Disconnect();
                    // RemoveAt shifts every later client down by one, so the loop below resets
                    // each Id to its new index: removing index 1 from three clients leaves Ids 0
                    // and 1.
                    ClientList.RemoveAt(client);

                    foreach (var c in ClientList)
                    {
                        c.Id = count++;
                    }
                    State.UsersConnected--;
                    Evrafen.Status.Add("CLIENT", "Client Removed.");
                    break;
                default:
                    // Request codes other than LOGOFF are passed on unchanged.
                    NewClientRequest(client, request, data, len);
                    break;
            }
        }

        public int GetCount()
        {
            return ClientList.Count;
        }

        public void Alert(FocusData fd)
        {
            foreach (var c in ClientList)
            {
                c.SendAlert(fd);
            }
        }

        public void Alert(ScanData sd)
        {
            foreach (var c in ClientList)
            {
                c.SendAlert(sd);
            }
        }

        /// <summary>
        /// client must be a current list index; List indexing throws ArgumentOutOfRangeException
        /// otherwise.
        /// </summary>
        public void SendResponse(int client, byte id, byte[] b)
        {
            ClientList[client].SendResponse(id, b);
        }

        public void Shutdown()
        {
            foreach (var c in ClientList)
            {
                c.Disconnect();
            }
        }

        public event ClientRequestHandler OnClientRequest;
        protected virtual void NewClientRequest(int client, byte request, byte[] data, UInt32 len)
        {
            // With no subscriber the request is dropped.
            if (OnClientRequest != null)
                OnClientRequest(this, client, request, data, len);
        }
    }
}
