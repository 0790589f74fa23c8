/*
 * Keeps the last winSize samples in a circular array and, on each Input, copies them in time order
 * into a window array for display. Before the ring first wraps, the window holds the samples
 * received so far right-aligned with zeros in front. After wrapping, it holds exactly winSize of
 * the newest samples, oldest first. Initialize must run, through the sized constructor or
 * directly, before Input or Clear, since the parameterless constructor leaves both arrays null.
 */
using System;

namespace Net.UI.View.Oscilloscope
{
    internal class WindowRingBuffer
    {
        #region local varible

        /// <summary>
        /// Ring and window lengths are both set to winSize in Initialize.
        /// </summary>
        private int ringBufferLen;
        private int[] ringBuffer;
        /// <summary>
        /// Next write position in ringBuffer, from 0 up to ringBufferLen.
        /// </summary>
        private int ringBufferIndex;

        private int winBufferLen;
        private int[] winBuffer;

        private bool isFull;
        private bool disposed;

        private int space;
        private int surplus;

        private int tailLen;

        #endregion

        #region Constructor / Destructor / Dispose

        public WindowRingBuffer()
        {

        }

        public WindowRingBuffer(int winSize)
        {
            this.Initialize(winSize);
        }

        ~WindowRingBuffer()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    CustomDispose();
                }

                this.disposed = true;
            }
        }

        public void Clear()
        {
            // Resets the write position and zeroes both arrays, so the next Input starts again
            // from a zero-padded window.
            ringBufferIndex = 0;
            isFull = false;

            Array.Clear(ringBuffer, 0, ringBufferLen);
            Array.Clear(winBuffer, 0, winBufferLen);
        }

        private void CustomDispose()
        {
            if (ringBuffer != null)
            {
                ringBuffer = null;
            }

            if (winBuffer != null)
            {
                winBuffer = null;
            }
        }

        #endregion

        public void Initialize(int winSize)
        {
            CustomDispose();
            // Forces a collection so the arrays just released can be reclaimed before the new ones
            // are allocated.
            GC.Collect();

            ringBufferLen = winSize;
            ringBuffer = new int[ringBufferLen];
            ringBufferIndex = 0;

            winBufferLen = winSize;
            winBuffer = new int[winBufferLen];

            isFull = false;
            // Resetting disposed lets an instance be reused after Dispose by calling Initialize
            // again.
            disposed = false;
            space = 0;
            tailLen = 0;
        }
        
        public bool Input(int[] dataArray, out int[] outcomeArray, out int outcomeLen)
        {
            space = ringBufferLen - ringBufferIndex;

            // Writing exactly the remaining space leaves ringBufferIndex at ringBufferLen without
            // setting isFull; the next call then has space 0 and wraps from index 0.
            if (space >= dataArray.Length)
            {
                Array.Copy(dataArray, 0, ringBuffer, ringBufferIndex, dataArray.Length);
                ringBufferIndex += dataArray.Length;
            }
            else
            {
                // The wrap copy needs surplus no larger than ringBufferLen; a dataArray longer
                // than space plus the whole ring makes Array.Copy throw.
                surplus = dataArray.Length - space;

                Array.Copy(dataArray, 0, ringBuffer, ringBufferIndex, space);
                Array.Copy(dataArray, space, ringBuffer, 0, surplus);

                ringBufferIndex = surplus;
                isFull = true;
            }

            // The same winBuffer is returned on every call, so its contents change on the next
            // Input.
            outcomeArray = winBuffer;
            outcomeLen = winBufferLen;
            if (isFull)
            {
                // Once wrapped, the oldest sample sits at ringBufferIndex; e.g. winSize 5 holding
                // [1,2], then input [3,4,5,6], gives ring [6,2,3,4,5] with index 1, tailLen 4 and
                // window [2,3,4,5,6].
                tailLen = ringBufferLen - ringBufferIndex;

                Array.Copy(ringBuffer, ringBufferIndex, winBuffer, 0, tailLen);
                Array.Copy(ringBuffer, 0, winBuffer, tailLen, ringBufferIndex);
            }
            else
            {
                // E.g. winSize 5 after input [1,2]: index 2, tailLen 3, window [0,0,0,1,2]. Later
                // calls overwrite an ever larger tail, so the leading zeros stay until the ring
                // wraps.
                tailLen = winBufferLen - ringBufferIndex;

                Array.Copy(ringBuffer, 0, winBuffer, tailLen, ringBufferIndex);
            }

            // True once the ring has wrapped at least once; only Clear or Initialize sets it back
            // to false.
            return isFull;
        }
    }
}
