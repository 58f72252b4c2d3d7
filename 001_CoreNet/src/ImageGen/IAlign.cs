/*
 * Settable properties of an alignment image object, layered on the shared IimagesBase fields:
 * width, reference string, swath count and height, an ALIGN_MODE, and unsigned range, stitch-range
 * and margin values.
 */
using JasmineWrapper.ImageGen;
using System;

namespace CoreNet.ImageGen
{
    public interface IAlign : IimagesBase
    {
        double      Width           { get; set; }
        String      Ref             { get; set; }
        int         Swaths          { get; set; }
        uint        SwathHeight     { get; set; }
        ALIGN_MODE  Mode            { get; set; }
        uint        NativeCross     { get; set; }
        uint        DownWebRange    { get; set; }
        uint        CrossWebRange   { get; set; }
        uint        DWStitchRange   { get; set; }
        uint        CWStitchRange   { get; set; }
        uint        Margin          { get; set; }
        string      type            { get; set; }
    }
}
