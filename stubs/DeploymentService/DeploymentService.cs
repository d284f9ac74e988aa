// Stand-in for the deployment service: sends one TDeploymentPipeBuffer, built from key=value
// arguments, to the page's monitor pipe and prints the reply's result_dwValue.
//   mono DeploymentService.exe type=1 task=7 tasktype=1 time=20261214101500 computer=PC1 caption="Patch KB100" detail=Downloading
// Keys: type, task, tasktype, time, computer, caption, detail, session, icon, status, index, cancel.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using LsapiDotnet;

namespace OperationsDeploys.Service
{
    public static class DeploymentService
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CallNamedPipe(string lpNamedPipeName, byte[] lpInBuffer, uint nInBufferSize,
            byte[] lpOutBuffer, uint nOutBufferSize, ref uint lpBytesRead, uint nTimeOut);

        public static int Main(string[] args)
        {
            Console.WriteLine("result_dwValue={0}", Send(args));
            return 0;
        }

        /// <summary>Sends one message, built from key=value arguments, and returns the reply's result_dwValue.</summary>
        public static int Send(params string[] args)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                fields[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }
            Func<string, int> number = key => fields.ContainsKey(key) ? Convert.ToInt32(fields[key]) : 0;
            Func<string, byte[]> text = key =>
            {
                byte[] field = new byte[512];
                if (fields.ContainsKey(key))
                {
                    Encoding.Unicode.GetBytes(fields[key], 0, Math.Min(fields[key].Length, 255), field, 0);
                }
                return field;
            };

            TDeploymentPipeBuffer data = new TDeploymentPipeBuffer();
            data.dwMessageType = number("type");
            data.deploymenttask_id = data.status_taskId = data.patchstatus_taskId = number("task");
            data.deploymenttask_dtype = number("tasktype");
            data.deploymenttask_dTime = text("time");
            data.deploymenttask_dTaskStatus = text("detail");
            data.deploymenttask_compName = data.status_compName = data.patchstatus_compName = text("computer");
            data.deploymenttask_compStatus = new byte[512];
            data.deploymenttask_patchName = text("caption");
            data.deploymenttask_sessionID = text("session");
            data.status_iconId = number("icon");
            data.status_compStatus = text("status");
            data.patchstatus_patchIndex = number("index");
            data.cancellation_taskid = number("cancel");

            int size = Marshal.SizeOf(data);
            byte[] message = new byte[size], reply = new byte[size];
            GCHandle pin = GCHandle.Alloc(message, GCHandleType.Pinned);
            Marshal.StructureToPtr(data, pin.AddrOfPinnedObject(), false);
            pin.Free();

            string pipeName = @"\\.\pipe\" + BrandingLsapi.LoadBrandingString(6) + "_" + BrandingLsapi.LoadBrandingString(8) + "." +
                BrandingLsapi.LoadBrandingString(9) + "_monitor_deployment";
            uint read = 0;
            if (!CallNamedPipe(pipeName, message, (uint)size, reply, (uint)size, ref read, 5000))
            {
                throw new InvalidOperationException("CallNamedPipe failed, error " + Marshal.GetLastWin32Error());
            }
            pin = GCHandle.Alloc(reply, GCHandleType.Pinned);
            data = (TDeploymentPipeBuffer)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(TDeploymentPipeBuffer));
            pin.Free();
            return data.result_dwValue;
        }
    }
}
