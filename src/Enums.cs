namespace CynapBase
{
    /// <summary>
    /// 入力種類
    /// </summary>
    internal enum InputTypes
    {
        /// <summary>
        /// Visualizer
        /// </summary>
        itVisualizer = 0x01,

        /// <summary>
        /// HDMI
        /// </summary>
        itHDMI = 0x62,

        /// <summary>
        /// Computer
        /// </summary>
        itComputer = 0x02,

        /// <summary>
        /// Disc
        /// </summary>
        itDisc = 0x63,

        /// <summary>
        /// Webcam
        /// </summary>
        itWebcam = 0x10,

        /// <summary>
        /// Stream
        /// </summary>
        itStream = 0x11,

        /// <summary>
        /// Cynap入力
        /// </summary>
        itCynap = 0x61,
    }
}
