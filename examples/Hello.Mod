MODULE Hello;
VAR n: INTEGER;
PROCEDURE Square(x: INTEGER): INTEGER;
BEGIN RETURN x * x
END Square;
BEGIN
  WRITE("Hello, world"); WRITELN();
  n := 1;
  WHILE n <= 3 DO
    IF n # 2 THEN WRITE(Square(n) + 10 DIV 5 - 1); WRITELN() END;
    n := n + 1
  END
END Hello.
