// ApplicationController compares GatewayManager.ConnectedState (Proxy.SDK.GateWayConnectedState)
// with GatewayConnectStateEnum: the console's name for the same enum.
global using GatewayConnectStateEnum = Proxy.SDK.GateWayConnectedState;
