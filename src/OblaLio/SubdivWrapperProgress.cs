using System;
using OblaLio.Modeler;
using OblaLio.Geometry;
using OblaLio.Settings;
using Point3D = OblaLio.Geometry.Point3D;
using Vector3D = OblaLio.Geometry.Vector;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;

namespace OblaLio
{
    // This is the progress reporting class. m_progressTracker contains the progress tracker object.
    // Note that it is static in this class and is (re)set each time an instance is created.
    internal class SubdivWrapperProgress
    {
        /// <summary>
        /// Shared by every instance: constructing a new instance replaces the tracker that the
        /// static Progress callback steps.
        /// </summary>
        private static IProgressTrackerTask m_progressTracker;
        private static bool m_interrupted;
        public static SubdivWrapperProgress Instance = null;

        /// <summary>
        /// Setting this makes the next Progress call return -1, which is how cancellation reaches
        /// the native caller.
        /// </summary>
        unsafe public static void SetInterrupted(bool interrupted) {
            m_interrupted = interrupted;
        }

        unsafe public static bool IsInterrupted()
        {
            return m_interrupted;
        }

        public SubdivWrapperProgress(IProgressTrackerTask progressTracker)
        {
            SubdivWrapperProgress.m_progressTracker = progressTracker;
            // A new tracker starts uncancelled, so a previous run's interrupt does not leak into
            // this one.
            m_interrupted = false;
        }

        /// <summary>
        /// Returns 1 to continue and -1 when interrupted; an nsteps of -1 only polls the interrupt
        /// state and does not step the tracker.
        /// </summary>
        unsafe public static int Progress(int nsteps, sbyte* message)
        {
            int result = -1; // BAD
            //Peek interrupted status
            if (!m_interrupted)
            {
                // Flips -1 to 1, so the result is 1 only while no interrupt is set.
                result = -result; // OK
            }

            // If not the special case, step the progress tracker
            if (nsteps != -1)
            {
                // If there is no message
                if (message == null)
                { // poke Step() without string
                    m_progressTracker.Step();
                }
                else
                { // convert message to a string and poke Step() with the string.
                    {
                        // The pointer is read as a null-terminated 8-bit string, so the native
                        // side must pass a terminated buffer.
                        string step_message = new string(message);
                        m_progressTracker.Step(step_message);
                    }
                }
            }
            return result;
        }
    }
}
