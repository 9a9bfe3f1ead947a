-- MktProApi schema for SQL Server: the tables and procedures that OrderRepository and
-- CandleDataService call.

CREATE TABLE tbl_OrderRequest
(
    LocalOrderID    INT IDENTITY(1,1) PRIMARY KEY,
    OrderMode       VARCHAR(20)    NULL,
    ClientCode      VARCHAR(50)    NULL,
    Exchange        CHAR(1)        NULL,
    ExchangeType    CHAR(1)        NULL,
    ScripCode       INT            NULL,
    ScriptData      VARCHAR(100)   NULL,
    OrderType       VARCHAR(10)    NULL,
    Qty             INT            NULL,
    DisQty          INT            NULL,
    Price           DECIMAL(18, 4) NULL,
    StopLossPrice   DECIMAL(18, 4) NULL,
    IsIntraday      BIT            NULL,
    OrderValidity   INT            NULL,
    AHPlaced        VARCHAR(1)     NULL,
    AppSource       VARCHAR(50)    NULL,
    DeviceID        VARCHAR(100)   NULL,
    AlgoID          INT            NULL,
    PublicIP        VARCHAR(50)    NULL,
    ValidTillDate   DATETIME2      NULL,
    LastRequestTime DATETIME2      NULL,
    RefreshRate     VARCHAR(10)    NULL,
    RemoteOrderID   VARCHAR(50)    NULL,
    CreatedAt       DATETIME2      NOT NULL DEFAULT SYSDATETIME()
);
GO

CREATE TABLE tbl_OrderResponse
(
    OrderResponseID INT IDENTITY(1,1) PRIMARY KEY,
    OrderRequestID  INT            NULL,
    OrderMode       VARCHAR(20)    NULL,
    BrokerOrderID   INT            NULL,
    ClientCode      VARCHAR(50)    NULL,
    Exch            CHAR(1)        NULL,
    ExchType        CHAR(1)        NULL,
    ExchOrderID     VARCHAR(100)   NULL,
    LocalOrderID    INT            NULL,
    RMSResponseCode INT            NULL,
    Message         VARCHAR(500)   NULL,
    ScripCode       INT            NULL,
    Status          VARCHAR(20)    NULL,
    ResponseTime    DATETIME2      NULL,
    RemoteOrderID   VARCHAR(50)    NULL,
    CreatedAt       DATETIME2      NOT NULL DEFAULT SYSDATETIME()
);
GO

CREATE TABLE tbl_OrderAction
(
    OrderActionID  INT IDENTITY(1,1) PRIMARY KEY,
    OrderMode      VARCHAR(20)   NULL,
    BrokerOrderID  INT           NULL,
    RemoteOrderID  VARCHAR(50)   NULL,
    ActionType     VARCHAR(20)   NULL,
    RequestPayload NVARCHAR(MAX) NULL,
    RequestedBy    VARCHAR(50)   NULL,
    CreatedAt      DATETIME2     NOT NULL DEFAULT SYSDATETIME()
);
GO

CREATE TABLE tbl_Candle
(
    ScripCode   INT            NOT NULL,
    Exchange    VARCHAR(10)    NOT NULL,
    [Timestamp] DATETIME2      NOT NULL,
    [Open]      DECIMAL(18, 4) NOT NULL,
    High        DECIMAL(18, 4) NOT NULL,
    Low         DECIMAL(18, 4) NOT NULL,
    [Close]     DECIMAL(18, 4) NOT NULL,
    Volume      BIGINT         NOT NULL,
    CONSTRAINT PK_tbl_Candle PRIMARY KEY (ScripCode, Exchange, [Timestamp])
);
GO

CREATE PROCEDURE pr_InsertOrderAction
    @OrderMode VARCHAR(20), @BrokerOrderID INT, @RemoteOrderID VARCHAR(50), @ActionType VARCHAR(20),
    @RequestPayload NVARCHAR(MAX), @RequestedBy VARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO tbl_OrderAction (OrderMode, BrokerOrderID, RemoteOrderID, ActionType, RequestPayload, RequestedBy)
    VALUES (@OrderMode, @BrokerOrderID, @RemoteOrderID, @ActionType, @RequestPayload, @RequestedBy);
END
GO

CREATE PROCEDURE pr_PlaceOrder_Request
    @OrderMode VARCHAR(20), @ClientCode VARCHAR(50), @Exchange CHAR(1), @ExchangeType CHAR(1),
    @ScripCode INT, @ScriptData VARCHAR(100), @OrderType VARCHAR(10), @Qty INT, @DisQty INT,
    @Price DECIMAL(18, 4), @StopLossPrice DECIMAL(18, 4), @IsIntraday BIT, @OrderValidity INT,
    @AHPlaced VARCHAR(1), @AppSource VARCHAR(50), @DeviceID VARCHAR(100), @AlgoID INT,
    @PublicIP VARCHAR(50), @ValidTillDate DATETIME2, @LastRequestTime DATETIME2,
    @RefreshRate VARCHAR(10), @RemoteOrderID VARCHAR(50), @LocalOrderID INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO tbl_OrderRequest (OrderMode, ClientCode, Exchange, ExchangeType, ScripCode, ScriptData,
        OrderType, Qty, DisQty, Price, StopLossPrice, IsIntraday, OrderValidity, AHPlaced, AppSource,
        DeviceID, AlgoID, PublicIP, ValidTillDate, LastRequestTime, RefreshRate, RemoteOrderID)
    VALUES (@OrderMode, @ClientCode, @Exchange, @ExchangeType, @ScripCode, @ScriptData,
        @OrderType, @Qty, @DisQty, @Price, @StopLossPrice, @IsIntraday, @OrderValidity, @AHPlaced, @AppSource,
        @DeviceID, @AlgoID, @PublicIP, @ValidTillDate, @LastRequestTime, @RefreshRate, @RemoteOrderID);
    SET @LocalOrderID = SCOPE_IDENTITY();
END
GO

CREATE PROCEDURE pr_PlaceOrder_Response
    @OrderRequestID INT, @OrderMode VARCHAR(20), @BrokerOrderID INT, @ClientCode VARCHAR(50),
    @Exch CHAR(1), @ExchType CHAR(1), @ExchOrderID VARCHAR(100), @LocalOrderID INT,
    @RMSResponseCode INT, @Message VARCHAR(500), @ScripCode INT, @Status VARCHAR(20),
    @ResponseTime DATETIME2, @RemoteOrderID VARCHAR(50), @OrderResponseID INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO tbl_OrderResponse (OrderRequestID, OrderMode, BrokerOrderID, ClientCode, Exch, ExchType,
        ExchOrderID, LocalOrderID, RMSResponseCode, Message, ScripCode, Status, ResponseTime, RemoteOrderID)
    VALUES (@OrderRequestID, @OrderMode, @BrokerOrderID, @ClientCode, @Exch, @ExchType,
        @ExchOrderID, @LocalOrderID, @RMSResponseCode, @Message, @ScripCode, @Status, @ResponseTime, @RemoteOrderID);
    SET @OrderResponseID = SCOPE_IDENTITY();
END
GO

CREATE PROCEDURE pr_ModifyOrderRequest
    @OrderMode VARCHAR(20), @RemoteOrderID VARCHAR(50), @ExchOrderID VARCHAR(100), @Qty INT,
    @DisQty INT, @Price DECIMAL(18, 4), @StopLossPrice DECIMAL(18, 4)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE tbl_OrderRequest
    SET Qty = COALESCE(@Qty, Qty),
        DisQty = COALESCE(@DisQty, DisQty),
        Price = COALESCE(@Price, Price),
        StopLossPrice = COALESCE(@StopLossPrice, StopLossPrice)
    WHERE RemoteOrderID = @RemoteOrderID;
END
GO

CREATE PROCEDURE pr_ModifyOrder_Response
    @OrderMode VARCHAR(20), @ExchOrderID VARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE tbl_OrderResponse SET Status = 'Modified', OrderMode = @OrderMode WHERE ExchOrderID = @ExchOrderID;
END
GO

CREATE PROCEDURE pr_CancelOrder_Request
    @OrderMode VARCHAR(20), @ExchOrderID VARCHAR(100), @Qty INT, @DisQty INT,
    @Price DECIMAL(18, 4), @StopLossPrice DECIMAL(18, 4)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE tbl_OrderResponse SET Status = 'CancelRequested' WHERE ExchOrderID = @ExchOrderID;
END
GO

CREATE PROCEDURE pr_CancelOrder_Response
    @OrderMode VARCHAR(20), @ExchOrderID VARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE tbl_OrderResponse SET Status = 'Cancelled' WHERE ExchOrderID = @ExchOrderID;
END
GO

CREATE PROCEDURE pr_InsertCandle
    @ScripCode INT, @Exchange VARCHAR(10), @Timestamp DATETIME2, @Open DECIMAL(18, 4),
    @High DECIMAL(18, 4), @Low DECIMAL(18, 4), @Close DECIMAL(18, 4), @Volume BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE tbl_Candle
    SET [Open] = @Open, High = @High, Low = @Low, [Close] = @Close, Volume = @Volume
    WHERE ScripCode = @ScripCode AND Exchange = @Exchange AND [Timestamp] = @Timestamp;
    IF @@ROWCOUNT = 0
        INSERT INTO tbl_Candle (ScripCode, Exchange, [Timestamp], [Open], High, Low, [Close], Volume)
        VALUES (@ScripCode, @Exchange, @Timestamp, @Open, @High, @Low, @Close, @Volume);
END
GO
