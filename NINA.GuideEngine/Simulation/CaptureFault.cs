/*
 * Three capture fault kinds, numbered zero to two in declaration order.
 */
namespace NINA.GuideEngine.Simulation;

public enum CaptureFault { Failure, Timeout, Disconnect }
