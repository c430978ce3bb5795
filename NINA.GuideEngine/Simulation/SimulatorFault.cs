/*
 * Five simulator fault kinds; Clouds is zero and Runaway is four.
 */
namespace NINA.GuideEngine.Simulation;

public enum SimulatorFault { Clouds, Bump, MountStopsResponding, CameraFailure, Runaway }
