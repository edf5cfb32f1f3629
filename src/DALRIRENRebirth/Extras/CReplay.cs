/*
 * Records and replays player input as one bitmask per game frame in a fixed-size buffer, and
 * stores it in a small binary file. Recording starts from a cleared buffer: WriteFrame ORs the
 * current CInput button states into the frame and advances. Playback decodes each stored mask back
 * into booleans for CInput.ApplyReplayInput. Both directions share m_CurrentFrame and the MaxedOut
 * flag, so a replay must be cleared or loaded before the other direction is used. Save and Load
 * write and read a version int, the length, then one Int32 per frame.
 */
using System.IO;
using DALRIREN.Core;

namespace DALRIRENRebirth.Extras
{
    class CReplay
    {
        /// <summary>
        /// Evaluates to 216000 / 20 = 10800 frames, the buffer capacity.
        /// </summary>
        public const int MaxLength = 60 * 60 * 60 / 20;

        int m_CurrentFrame = 0;
        int m_Length = 0;
        /// <summary>
        /// Set when recording fills the buffer or playback passes the recorded length; after that
        /// both WriteFrame and ReadFrame refuse to do anything.
        /// </summary>
        bool m_MaxedOut = false;
        public bool MaxedOut
        {
            get
            {
                return m_MaxedOut;
            }
        }

        /// <summary>
        /// Bit flags packed into SReplayFrame.Buttons; each stored int combines any of these
        /// values.
        /// </summary>
        enum ButtonCodes
        {
            JumpHit = 1,
            JumpDown = 2,
            ResetHit = 4,
            ResetDown = 8,
            LeftDown = 16,
            RightDown = 32,
            DownDown = 64,
            UpDown = 128,
            RollLeftHit = 256,
            RollLeftDown = 1024,
            RollRightHit = 2048,
            RollRightDown = 4096
        }

        SReplayFrame[] m_Frames = new SReplayFrame[ MaxLength ];

        public CReplay()
        {
            Clear();
        }

        public void Clear()
        {
            m_MaxedOut = false;
            m_CurrentFrame = 0;
            m_Length = 0;
            for ( int i = 0; i < MaxLength; ++i )
            {
                m_Frames[ i ].Buttons = 0;
            }
        }

        public bool WriteFrame()
        {
            if ( m_MaxedOut )
                return false;

            // Bits are ORed onto whatever is already in the frame, so this depends on Clear having
            // zeroed the buffer beforehand.
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.jump.hit ? ( int )ButtonCodes.JumpHit : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.jump.down ? ( int )ButtonCodes.JumpDown : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.reset.hit ? ( int )ButtonCodes.ResetHit : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.reset.down ? ( int )ButtonCodes.ResetDown : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.left.down ? ( int )ButtonCodes.LeftDown : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.right.down ? ( int )ButtonCodes.RightDown : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.down.down ? ( int )ButtonCodes.DownDown : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.up.down ? ( int )ButtonCodes.UpDown : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.rollLeft.hit ? ( int )ButtonCodes.RollLeftHit : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.rollLeft.down ? ( int )ButtonCodes.RollLeftDown : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.rollRight.hit ? ( int )ButtonCodes.RollRightHit : 0 );
            m_Frames[ m_CurrentFrame ].Buttons |= ( CInput.Instance.PlayerState.rollRight.down ? ( int )ButtonCodes.RollRightDown : 0 );

            AdvanceFrame();
            // The length is the count of written frames: after the first write m_CurrentFrame is
            // 1, so m_Length is 1.
            m_Length = m_CurrentFrame;
            return true;
        }

        public bool ReadFrame()
        {
            if ( m_MaxedOut )
                return false;

            // If CInput rejects the replayed input, the frame is not advanced, so the same frame
            // is offered again on the next call.
            if ( !CInput.Instance.ApplyReplayInput(
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.JumpHit ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.JumpDown ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.ResetHit ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.ResetDown ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.LeftDown ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.RightDown ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.DownDown ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.UpDown ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.RollLeftHit ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.RollLeftDown ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.RollRightHit ) > 0 ? true : false ),
                ( ( m_Frames[ m_CurrentFrame ].Buttons & ( int )ButtonCodes.RollRightDown ) > 0 ? true : false ) ) )
                return false;

            AdvanceFrame();
            // Playback ends after the last recorded frame: with m_Length 3, frames 0, 1 and 2 are
            // applied, then m_CurrentFrame reaches 3, MaxedOut is set, and the next call returns
            // false.
            if ( m_CurrentFrame >= m_Length )
            {
                m_MaxedOut = true;
            }
            return true;
        }

        private void AdvanceFrame()
        {
            ++m_CurrentFrame;
            // Reaching 10800 stops recording, which keeps m_CurrentFrame from indexing past the
            // end of m_Frames.
            if ( m_CurrentFrame >= MaxLength )
            {
                m_MaxedOut = true;
            }
        }

        internal void Save( FileStream stream )
        {
            BinaryWriter writer = new BinaryWriter( stream );
            // A leading format number of 1 comes before the frame count.
            writer.Write( 1 );
            writer.Write( m_Length );
            for ( int i = 0; i < m_Length; ++i )
            {
                writer.Write( m_Frames[ i ].Buttons );
            }
            // Closing the BinaryWriter also closes the FileStream passed in, so the caller cannot
            // use that stream afterwards.
            writer.Close();
        }

        internal void Load( FileStream stream )
        {
            // Clear resets m_CurrentFrame and MaxedOut, so a loaded replay starts playback from
            // frame 0.
            Clear();
            BinaryReader reader = new BinaryReader( stream );
            // This read moves past the leading format int written by Save.
            int version = reader.ReadInt32();
            m_Length = reader.ReadInt32();
            // Capping the length keeps the read loop inside the 10800-frame buffer; a negative
            // length makes the loop run zero times.
            if ( m_Length > MaxLength )
            {
                m_Length = MaxLength;
            }
            for ( int i = 0; i < m_Length; ++i )
            {
                m_Frames[ i ].Buttons = reader.ReadInt32();
            }
            reader.Close();
        }
    }
}
