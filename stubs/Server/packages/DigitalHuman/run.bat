@echo off
rem DigitalHuman sample package: the start file the project button names
echo DigitalHuman is running in %~dp0
